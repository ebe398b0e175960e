/*
 * Exports a save extension that writes a DataTable to a CSV file. Save first copies the caller's
 * key/value parameters into the properties, then builds the whole CSV text in memory and writes it
 * to the file in one call. Parameter keys must match the names listed in the constructor. The
 * properties keep their values between calls on the same instance, so a key left out of a later
 * call reuses the earlier setting.
 */
using DataCollection.Agent.Core.Extensibility.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace DataCollection.Agent.Core.Extensibility.CSV
{
    [Export("CalvoNix.CSV", typeof(ISaveExtension))]
    public class ToCSV : ISaveExtension
    {
        #region Fields

        /// <summary>
        /// These names are the exact keys ProcessParameters looks up. GetParameters returns this
        /// same list object, so a caller that edits the returned list edits this instance's list.
        /// </summary>
        private List<string> m_Parameters = new List<string>();
        private string m_LastError = string.Empty;

        #endregion Fields

        #region Constructors

        public ToCSV()
        {
            this.m_Parameters.Add("Save to file");
            this.m_Parameters.Add("Seperator");
            this.m_Parameters.Add("Enclose with quote");
        }

        #endregion Constructors

        #region Public Methods

        public List<string> GetParameters()
        {
            return this.m_Parameters;
        }

        public string GetLastError()
        {
            return this.m_LastError;
        }

        public bool Save(DataTable data, List<KeyValuePair<string, string>> parameters)
        {
            bool success = false;

            if (this.ProcessParameters(parameters))
            {
                string csv = this.ConvertDatasourceCollectionToCSVString(data, Seperator, EncloseWithQuotes);
                // The writer overwrites any existing file at the path, and the finally block
                // closes it even if the write throws.
                StreamWriter writer = new StreamWriter(this.SaveLocation);
                try
                {
                    // The text already ends with a line break, so WriteLine leaves one extra blank
                    // line at the end of the file.
                    writer.WriteLine(csv);
                }
                finally
                {
                    writer.Close();
                }
                success = true;
            }

            return success;
        }

        #endregion Public Methods

        #region Properties

        public string SaveLocation { get; set; }

        public string Seperator { get; set; }

        public bool EncloseWithQuotes { get; set; }

        #endregion Properties

        #region Private methods

        private bool ProcessParameters(List<KeyValuePair<string, string>> parameters)
        {
            if (parameters.Any(x => x.Key == "Save to file"))
            {
                // If a key appears more than once, only its first value is used.
                this.SaveLocation = parameters.Where(x => x.Key == "Save to file").FirstOrDefault().Value;
            }

            if (parameters.Any(x => x.Key == "Seperator"))
            {
                this.Seperator = parameters.Where(x => x.Key == "Seperator").FirstOrDefault().Value;
            }

            if (parameters.Any(x => x.Key == "Enclose with quote"))
            {
                string encloseWithQuotesstring = parameters.Where(x => x.Key == "Enclose with quote").FirstOrDefault().Value;
                bool encloseWithQuotesBoolean = true;

                // TryParse accepts "true" or "false" in any letter case; any other text leaves
                // EncloseWithQuotes at its previous value.
                if (bool.TryParse(encloseWithQuotesstring, out encloseWithQuotesBoolean))
                {
                    this.EncloseWithQuotes = encloseWithQuotesBoolean;
                }
            }

            // Returns true in every case, so Save writes the file whenever it is called.
            return true;
        }

        private string ConvertDatasourceCollectionToCSVString(DataTable data, string seperator, bool encloseWithQuotes)
        {
            StringBuilder csv = new StringBuilder(string.Empty);
            // The header row joins the columns with the separator and applies no quoting or
            // escaping.
            for (int index = 0; index < data.Columns.Count; index++)
            {
                if (index > 0)
                {
                    csv.Append(seperator);
                }

                csv.Append(data.Columns[index]);
            }

            csv.Append(Environment.NewLine);

            foreach (DataRow dataRow in data.Rows)
            {
                // With separator "," and quoting off, a row holding 1 and x,y is written as
                // 1,"x,y".
                for (int index = 0; index < data.Columns.Count; index++)
                {
                    if (index > 0)
                    {
                        csv.Append(seperator);
                    }

                    string value = dataRow[index].ToString();
                    // Quotes are doubled, and a value holding a quote, the separator or a line
                    // break is always enclosed, so a value of a"b is written as "a""b".
                    bool mustEnclose = value.Contains("\"") || value.Contains("\n") || value.Contains("\r") ||
                        (!string.IsNullOrEmpty(seperator) && value.Contains(seperator));
                    value = value.Replace("\"", "\"\"");
                    // When EncloseWithQuotes is on, every data value is quoted, including empty
                    // ones, which become "".
                    if (this.EncloseWithQuotes || mustEnclose)
                    {
                        value = "\"" + value + "\"";
                    }

                    csv.Append(value);
                }

                csv.Append(Environment.NewLine);
            }

            return csv.ToString();
        }
        #endregion Private methods
    }
}
