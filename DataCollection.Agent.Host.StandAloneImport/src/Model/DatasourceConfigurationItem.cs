/*
 * Bindable editor for one data source definition: it wraps a ZalroNorDataSourceConfigurationItem
 * and mirrors five of its string fields. Each setter ignores an unchanged value, raises the change
 * notification, then writes the value through to the wrapped item, so Object holds what was last
 * typed. The IDataErrorInfo indexer checks only the collection name and records the result in
 * IsCollectionNameValid. Load swaps in an item read from XML and copies its fields back through
 * the setters; Save writes the wrapped item out as XML.
 */
using DataCollection.Agent.Core.Contracts;
using GalaSoft.MvvmLight;
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace DataCollection.Agent.Host.StandAloneImport.Model
{
    public class DatasourceConfigurationItem : ObservableObject, IDataErrorInfo
    {
        #region Members 
        /// <summary>
        /// Every setter writes into this item and Load replaces it, so a reference taken through
        /// Object before Load keeps pointing at the old instance.
        /// </summary>
        private ZalroNorDataSourceConfigurationItem m_ZalroNorDataSourceConfigurationItem;

        public const string TargetZalroNorCollectionPropertyName = "TargetZalroNorCollection";
        private string m_TargetZalroNorCollection = string.Empty;

        public const string DataProviderPropertyName = "DataProvider";
        private string m_DataProvider = string.Empty;

        public const string ConnectionStringPropertyName = "ConnectionString";
        private string m_ConnectionString = string.Empty;

        public const string SelectStatementPropertyName = "SelectStatement";
        private string m_SelectStatement = string.Empty;

        public const string IndexFieldsAsSingleStringPropertyName = "IndexFieldsAsSingleString";
        private string m_IndexFieldsAsSingleString = string.Empty;

        public const string IsCollectionNameValidPropertyName = "IsCollectionNameValid";
        /// <summary>
        /// Starts false, so a new item counts as invalid until the indexer has checked the name;
        /// unlike the other properties it is never written through.
        /// </summary>
        private bool m_IsCollectionNameValid = false;

        #endregion

        #region Properties
        public string TargetZalroNorCollection
        {
            get
            {
                return m_TargetZalroNorCollection;
            }

            set
            {
                // Equal values return here without notifying or writing through; the same guard
                // repeats in each setter below.
                if (m_TargetZalroNorCollection == value)
                {
                    return;
                }

                m_TargetZalroNorCollection = value;
                
                RaisePropertyChanged(TargetZalroNorCollectionPropertyName);        

                m_ZalroNorDataSourceConfigurationItem.TargetZalroNorCollection = m_TargetZalroNorCollection;
            }
        }

        public string DataProvider
        {
            get
            {
                return m_DataProvider;
            }

            set
            {
                if (m_DataProvider == value)
                {
                    return;
                }

                m_DataProvider = value;
                RaisePropertyChanged(DataProviderPropertyName);

                m_ZalroNorDataSourceConfigurationItem.DataProvider = m_DataProvider;
            }
        }

        public string ConnectionString
        {
            get
            {
                return m_ConnectionString;
            }

            set
            {
                if (m_ConnectionString == value)
                {
                    return;
                }

                m_ConnectionString = value;
                RaisePropertyChanged(ConnectionStringPropertyName);

                m_ZalroNorDataSourceConfigurationItem.ConnectionString = m_ConnectionString;
            }
        }

        public string SelectStatement
        {
            get
            {
                return m_SelectStatement;
            }

            set
            {
                if (m_SelectStatement == value)
                {
                    return;
                }

                m_SelectStatement = value;
                RaisePropertyChanged(SelectStatementPropertyName);

                m_ZalroNorDataSourceConfigurationItem.SelectStatement = m_SelectStatement;
            }
        }

        public string IndexFieldsAsSingleString
        {
            get
            {
                return m_IndexFieldsAsSingleString;
            }

            set
            {
                if (m_IndexFieldsAsSingleString == value)
                {
                    return;
                }

                m_IndexFieldsAsSingleString = value;
                RaisePropertyChanged(IndexFieldsAsSingleStringPropertyName);

                m_ZalroNorDataSourceConfigurationItem.IndexFieldsAsSingleString = m_IndexFieldsAsSingleString;
            }
        }

        public bool IsCollectionNameValid
        {
            get
            {
                return m_IsCollectionNameValid;
            }

            set
            {
                if (m_IsCollectionNameValid == value)
                {
                    return;
                }

                m_IsCollectionNameValid = value;
                RaisePropertyChanged(IsCollectionNameValidPropertyName);
            }
        }

        /// <summary>
        /// Accepts one or more letters, digits, underscores or hyphens: "sales_2024-q1" matches,
        /// while "sales 2024", "sales.q1" and the empty string fail, the last because + needs at
        /// least one character.
        /// </summary>
        Regex m_CollectionNameRegEx = new Regex("^[A-Za-z_0-9-]+$");


        #endregion


        /// <summary>
        /// Initializes a new instance of the DatasourceConfigurationItem class.
        /// </summary>
        public DatasourceConfigurationItem()
        {
            m_ZalroNorDataSourceConfigurationItem = new ZalroNorDataSourceConfigurationItem();

            // Each new item gets a fresh GUID string as DataSourceName; Load replaces the whole
            // item, so a loaded definition keeps the name deserialized from its file.
            m_ZalroNorDataSourceConfigurationItem.DataSourceName = System.Guid.NewGuid().ToString();
        }

        public ZalroNorDataSourceConfigurationItem Object
        {
            get
            {
                return m_ZalroNorDataSourceConfigurationItem;
            }
        }

        #region IDataErrorInfo

        string m_Error = string.Empty;

        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Binding validation queries this per property name; any column other than
        /// TargetZalroNorCollection returns an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // Reset first so a message from an earlier collection-name check is not returned
                // for another column.
                m_Error = string.Empty;

                if (columnName == TargetZalroNorCollectionPropertyName)
                {
                    if (!m_CollectionNameRegEx.IsMatch(this.TargetZalroNorCollection))
                    {
                        m_Error = "De collectie naam is niet toegestaan!";
                        // The flag changes only when validation queries this column, and Import in
                        // MainViewModel refuses to run while it is false.
                        this.IsCollectionNameValid = false;
                    }
                    else
                    {
                        this.IsCollectionNameValid = true;
                    }
                }

                return m_Error;
            }
        }

        #endregion

        /// <summary>
        /// A missing file is ignored and the current values stay.
        /// </summary>
        public void Load(string filePath)
        {
            if (File.Exists(filePath))
            {
                using (StreamReader r = new StreamReader(filePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ZalroNorDataSourceConfigurationItem));

                    // The item is replaced before the setters below run, so their write-through
                    // lands in the new instance and rewrites values it already holds.
                    m_ZalroNorDataSourceConfigurationItem = (ZalroNorDataSourceConfigurationItem)serializer.Deserialize(r);

                    // Going through the setters raises a notification for each field whose value
                    // differs, refreshing the bound view.
                    this.TargetZalroNorCollection = m_ZalroNorDataSourceConfigurationItem.TargetZalroNorCollection;
                    this.DataProvider = m_ZalroNorDataSourceConfigurationItem.DataProvider;
                    this.ConnectionString = m_ZalroNorDataSourceConfigurationItem.ConnectionString;
                    this.SelectStatement = m_ZalroNorDataSourceConfigurationItem.SelectStatement;
                    this.IndexFieldsAsSingleString = m_ZalroNorDataSourceConfigurationItem.IndexFieldsAsSingleString;
                }
            }
        }

        public void Save(string filePath)
        {
            // Passing false overwrites an existing file instead of appending.
            using (TextWriter w = new StreamWriter(filePath, false))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ZalroNorDataSourceConfigurationItem));

                serializer.Serialize(w, m_ZalroNorDataSourceConfigurationItem);
            }
        }

    }
}
