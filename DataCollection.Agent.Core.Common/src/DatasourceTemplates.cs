/*
 * Reads a Templates object from a JSON file with Json.NET; the result is null when the file does
 * not exist or cannot be deserialized, so callers must check for null.
 */
using DataCollection.Agent.Core.Contracts;
using Newtonsoft.Json;
using System;
using System.IO;

namespace DataCollection.Agent.Core.Common
{
    public class DatasourceTemplates
    {
        #region "Constructors"

        public DatasourceTemplates()
        {
        }

        #endregion

        #region "Methods"
        public Templates Load(string filePath)
        {
            Templates result = null;

            var serializer = new JsonSerializer();

            if (File.Exists(filePath))
            {
                using (StreamReader sr = File.OpenText(filePath))
                {
                    using (JsonTextReader reader = new JsonTextReader(sr))
                    {
                        try
                        {
                            result = serializer.Deserialize<Templates>(reader);
                        }
                        catch (Exception exc)
                        {
                            // A parse failure is only written to the console, not to the event
                            // source, and Load then returns null.
                            System.Console.WriteLine(exc.Message);
                        }
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
