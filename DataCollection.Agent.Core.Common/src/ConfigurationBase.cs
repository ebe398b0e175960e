/*
 * Holds a list of configuration items of type T and persists the whole list as one XML document,
 * so Load replaces Items wholesale and Save rewrites the file from it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DataCollection.Agent.Core.Common
{
    public class ConfigurationBase<T>
    {
        public List<T> Items { get; set; }
        #region "Constructors"

        public ConfigurationBase()
        {
            Items = new List<T>();
        }

        #endregion
        public void Load(string filePath)
        {
            // A missing file is not an error: Items keeps its current content, which is an empty
            // list for a new instance.
            if (File.Exists(filePath))
            {
                using (var reader = new StreamReader(filePath))
                {
                    var serializer = new XmlSerializer(typeof(List<T>));
                    Items = (List<T>)serializer.Deserialize(reader);
                }
            }
        }

        public void Save(string filePath)
        {
            using (TextWriter writer = new StreamWriter(filePath, false))
            {
                var serializer = new XmlSerializer(typeof(List<T>));
                serializer.Serialize(writer, Items);
            }
        }
    }
}
