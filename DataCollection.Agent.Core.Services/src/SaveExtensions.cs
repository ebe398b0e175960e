/*
 * Finds save plug-ins with MEF in an Extensions folder beside the entry assembly and calls them.
 * Get lists the contract names found there, GetParameters asks a named ISaveExtension for its
 * parameter names, and ExecuteSave passes it a DataTable with name/value parameters. Each method
 * builds its own catalog over the folder, so nothing is cached between calls.
 */
using DataCollection.Agent.Core.Extensibility.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Data;
using System.IO;
using System.Reflection;

namespace DataCollection.Agent.Core.Services
{
    public class SaveExtensions
    {
        private string m_ExtensionsLocation = String.Empty;
        public SaveExtensions()
        {
            string MyAssemblyLocation = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The folder is resolved from the entry executable's location, which can differ from
            // the application base directory that Reports uses for its XML file.
            m_ExtensionsLocation = Path.Combine(MyAssemblyLocation, "Extensions");
        }

        /// <summary>
        /// Lists the contract name of every export from every part in the folder, not only
        /// ISaveExtension exports. A part with several exports adds several names.
        /// </summary>
        public List<string> Get()
        {
            List<string> result = new List<string>();
            AggregateCatalog MyExtensionCatalog = new AggregateCatalog();
            MyExtensionCatalog.Catalogs.Add(new DirectoryCatalog(m_ExtensionsLocation));
            foreach (ComposablePartCatalog availableExtensions in MyExtensionCatalog.Catalogs)
            {
                foreach (ComposablePartDefinition partDef in availableExtensions.Parts)
                {
                    foreach (ExportDefinition export in partDef.ExportDefinitions)
                    {
                        result.Add(export.ContractName);
                    }
                }
            }

            return result;
        }

        public List<string> GetParameters(string extension)
        {
            List<string> result = new List<string>();
            AggregateCatalog MyExtensionCatalog = new AggregateCatalog
            {
                Catalogs =
                {
                    new DirectoryCatalog(m_ExtensionsLocation)
                },
            };

            // DisableSilentRejection makes composition failures throw instead of quietly dropping
            // the part.
            CompositionContainer MyExtensionContainer = new CompositionContainer(MyExtensionCatalog, CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);

            if (MyExtensionContainer != null)
            {
                // The extension name is used as the MEF contract name. With no match, this returns
                // null and the method returns an empty list; with more than one match, this call
                // throws.
                ISaveExtension MyExtension = MyExtensionContainer.GetExportedValueOrDefault<ISaveExtension>(extension);
                if (MyExtension != null)
                {
                    foreach (string parameterName in MyExtension.GetParameters())
                    {
                        result.Add(parameterName);
                    }
                }
            }

            MyExtensionContainer.Dispose();
            MyExtensionCatalog.Dispose();
            return result;
        }

        public List<string> ExecuteSave(string extension, DataTable data, List<KeyValuePair<string, string>> parameters)
        {
            List<string> result = new List<string>();
            AggregateCatalog MyExtensionCatalog = new AggregateCatalog
            {
                Catalogs =
                {
                    new DirectoryCatalog(m_ExtensionsLocation)
                },
            };

            CompositionContainer MyExtensionContainer = new CompositionContainer(MyExtensionCatalog, CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);

            if (MyExtensionContainer != null)
            {
                ISaveExtension MyExtension = MyExtensionContainer.GetExportedValueOrDefault<ISaveExtension>(extension);
                if (MyExtension != null)
                {
                    // When no export matches, nothing is saved and no error is raised. The
                    // returned list is always empty.
                    MyExtension.Save(data, parameters);
                }
            }

            MyExtensionContainer.Dispose();
            MyExtensionCatalog.Dispose();
            return result;
        }

    }
}
