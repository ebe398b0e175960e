/*
 * Holds one data-source configuration as a bindable, data-contract object: each setter stores its
 * value and raises PropertyChanged by name, and setting DropBeforeLoad or IndexedFields also
 * recomputes IsCheckBoxBackGroundUpdateEnabled. IndexFieldsAsSingleString is a semicolon-joined
 * view of IndexedFields whose setter splits text back into that list, so both routes share one
 * notification and recompute path. The string indexer serves IDataErrorInfo for the target
 * collection name and the update frequency, keeping its message in a shared field that Error
 * returns; checking the name also rewrites IsCollectionNameValid, which Validate triggers
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// The datacollection data source configuration item.
    /// </summary>
    [DataContract]
    public class ZalroNorDataSourceConfigurationItem : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Rebuilt on every CollectionNameValid call and read nowhere else, so it carries no state
        /// between checks.
        /// </summary>
        private Regex m_CollectionNameRegEx;

        private Guid m_DataSourceId;
        private string m_DataSourceName;
        private string m_TargetZalroNorCollection;
        /// <summary>
        /// Written only by CollectionNameValid and by its own setter; it reflects the name as of
        /// the last check, not necessarily the current TargetZalroNorCollection.
        /// </summary>
        private bool m_IsCollectionNameValid;
        private string m_DataProvider;
        private string m_ConnectionString;
        private string m_SelectStatement;
        private List<string> m_IndexedFields;
        private bool m_IsBackgroundUpdateable;
        private int m_UpdateFrequency;
        private DateTime m_UpdateStartOn;
        private DateTime m_NextUpdateOn;
        private string m_LastResults;
        private bool m_DropBeforeLoad;
        private string m_LastProcessedFileCRCCode;
        private bool m_IsCheckBoxBackGroundUpdateEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public Guid DataSourceId
        {
            get
            {
                return m_DataSourceId;
            }
            set
            {
                m_DataSourceId = value;
                NotifyPropertyChanged("DataSourceId");
            }
        }

        [DataMember]
        public string DataSourceName
        {
            get
            {
                return m_DataSourceName;
            }
            set
            {
                m_DataSourceName = value;
                NotifyPropertyChanged("DataSourceName");
            }
        }

        [DataMember]
        public string TargetZalroNorCollection
        {
            get
            {
                return m_TargetZalroNorCollection;
            }
            set
            {
                m_TargetZalroNorCollection = value;
                NotifyPropertyChanged("TargetZalroNorCollection");
            }
        }

        [DataMember]
        public string DataProvider
        {
            get
            {
                return m_DataProvider;
            }
            set
            {
                m_DataProvider = value;
                NotifyPropertyChanged("DataProvider");
            }
        }

        [DataMember]
        public string ConnectionString
        {
            get
            {
                return m_ConnectionString;
            }
            set
            {
                m_ConnectionString = value;
                NotifyPropertyChanged("ConnectionString");
            }
        }

        [DataMember]
        public string SelectStatement
        {
            get
            {
                return m_SelectStatement;
            }
            set
            {
                m_SelectStatement = value;
                NotifyPropertyChanged("SelectStatement");
            }
        }

        [DataMember]
        public List<string> IndexedFields
        {
            get
            {
                return m_IndexedFields;
            }
            set
            {
                // Only assigning a list reaches this setter; Add or Remove on the current list
                // raises nothing and leaves IsCheckBoxBackGroundUpdateEnabled as it was. A null
                // list is stored as given, and the joined view then reads as an empty string.
                m_IndexedFields = value;
                // The joined text changes with the list, so bindings to both are told.
                NotifyPropertyChanged("IndexedFields");
                NotifyPropertyChanged("IndexFieldsAsSingleString");

                // Runs after both notifications, so the flag follows the new list; for example,
                // assigning an empty list while DropBeforeLoad is false gives false.
                DetermineIsCheckBoxBackGroundUpdateEnabled();
            }
        }

        /// <summary>
        /// Use this property for the datarid to show them (instead of widened grid for unique fields list)
        /// </summary>
        public string IndexFieldsAsSingleString
        {
            get
            {
                // Example: ["Id", "Code"] gives "Id;Code"; null or an empty list gives "". Names
                // are joined as they are, so a name containing ';' reads back as two names.
                if(IndexedFields != null && IndexedFields.Count > 0)
                {
                    return string.Join(";", m_IndexedFields);
                }

                return string.Empty;
            }

            set
            {
                // Routed through IndexedFields so the notifications and the checkbox recompute
                // still run. Split keeps empty and untrimmed parts: "Id;;Code " gives "Id", "",
                // "Code ". Null or "" gives a new empty list rather than null.
                if (!string.IsNullOrEmpty(value))
                {
                    IndexedFields = value.Split(';').ToList();
                }
                else
                {
                    IndexedFields = new List<string>();
                }
            }
        }

        [DataMember]
        public bool IsBackgroundUpdateable
        {
            get
            {
                return m_IsBackgroundUpdateable;
            }
            // Stored as given; this setter does not consult IsCheckBoxBackGroundUpdateEnabled, and
            // the value decides whether the indexer applies the UpdateFrequency range at all.
            set
            {
                m_IsBackgroundUpdateable = value;
                NotifyPropertyChanged("IsBackgroundUpdateable");
            }
        }

        /// <summary>
        /// Used in the viewmodel to enable / disable the gui component
        /// </summary>
        public bool IsCheckBoxBackGroundUpdateEnabled
        {
            // Derived state, recomputed whenever DropBeforeLoad or IndexedFields is set, so a
            // value written here lasts only until the next such change. It has no DataMember
            // attribute, so in this DataContract class the data-contract serializer leaves it out,
            // as it does IndexFieldsAsSingleString.
            get
            {
                return m_IsCheckBoxBackGroundUpdateEnabled;
            }
            set
            {
                m_IsCheckBoxBackGroundUpdateEnabled = value;
                NotifyPropertyChanged("IsCheckBoxBackGroundUpdateEnabled");
            }
        }

        [DataMember]
        public int UpdateFrequency
        {
            get
            {
                return m_UpdateFrequency;
            }
            // Stored unchecked; the 2 to 672 range is applied only by the indexer and only while
            // IsBackgroundUpdateable is true.
            set
            {
                m_UpdateFrequency = value;
                NotifyPropertyChanged("UpdateFrequency");
            }
        }

        [DataMember]
        public DateTime UpdateStartOn
        {
            get
            {
                return m_UpdateStartOn;
            }
            set
            {
                m_UpdateStartOn = value;
                NotifyPropertyChanged("UpdateStartOn");
            }
        }

        [DataMember]
        public DateTime NextUpdateOn
        {
            get
            {
                return m_NextUpdateOn;
            }
            set
            {
                m_NextUpdateOn = value;
                NotifyPropertyChanged("NextUpdateOn");
            }
        }

        [DataMember]
        public string LastResults
        {
            get
            {
                return m_LastResults;
            }
            set
            {
                m_LastResults = value;
                NotifyPropertyChanged("LastResults");
            }
        }

        [DataMember]
        public bool DropBeforeLoad
        {
            get
            {
                return m_DropBeforeLoad;
            }
            set
            {
                m_DropBeforeLoad = value;
                NotifyPropertyChanged("DropBeforeLoad");

                // Recomputed after the DropBeforeLoad event is raised; with no index fields, true
                // enables the checkbox and false disables it.
                DetermineIsCheckBoxBackGroundUpdateEnabled();
            }
        }

        [DataMember]
        public string LastProcessedFileCRCCode
        {
            get
            {
                return m_LastProcessedFileCRCCode;
            }
            set
            {
                m_LastProcessedFileCRCCode = value;
                NotifyPropertyChanged("LastProcessedFileCRCCode");
            }
        }
        
        [DataMember]
        public bool IsCollectionNameValid
        {
            get
            {
                return m_IsCollectionNameValid;
            }
            set
            {
                m_IsCollectionNameValid = value;
                NotifyPropertyChanged("IsCollectionNameValid");
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// Returns the message from the last indexer call only, empty before any call; m_Error is
        /// only ever assigned string.Empty or a fixed message, so it is never null.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }
        private string m_Error = string.Empty;
        #endregion

        /// <summary>
        /// Each instance gets a distinct DataSourceId and an UpdateStartOn of the current UTC time;
        /// with DropBeforeLoad false and an empty list, the recompute leaves the checkbox flag
        /// false.
        /// </summary>
        public ZalroNorDataSourceConfigurationItem()
        {
            DataSourceId = Guid.NewGuid();
            UpdateStartOn = DateTime.UtcNow;
            IndexedFields = new List<string>();

            DetermineIsCheckBoxBackGroundUpdateEnabled();
        }

        #region INotifyPropertyChanged members

        /// <summary>
        /// Tests the joined string rather than the count, so a list holding only one empty name,
        /// [""], counts as no fields and gives false, while ["", ""] joins to ";" and gives true.
        /// Example: DropBeforeLoad false and IndexedFields ["Id"] join to "Id", so true.
        /// </summary>
        private void DetermineIsCheckBoxBackGroundUpdateEnabled()
        {
            // The checkbox is only enable when dropbeforeload or indexedFields are specified
            if (DropBeforeLoad || !string.IsNullOrEmpty(IndexFieldsAsSingleString))
            {
                IsCheckBoxBackGroundUpdateEnabled = true;
            }
            else
            {
                IsCheckBoxBackGroundUpdateEnabled = false;
            }
        }


        /// <summary>
        /// When no handler is attached the event field is null and nothing happens; names are
        /// passed as literals and must match the property names exactly for bindings to pick them
        /// up.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IDataErrorInfo members

        /// <summary>
        /// Resets the shared error, then applies at most one rule, because a column name can equal
        /// only one of the two literals; other names return "". Querying "TargetZalroNorCollection"
        /// also writes IsCollectionNameValid and raises its change event, so reading validation
        /// changes state. Example: a target of "my data" returns the name message and sets
        /// IsCollectionNameValid false.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                m_Error = string.Empty;

                if (columnName == "TargetZalroNorCollection" && !CollectionNameValid())
                {
                    m_Error = "De collectie naam is niet toegestaan!";
                }

                if(columnName == "UpdateFrequency" && !IsUpdateIntervalValid())
                {
                    m_Error = "Waarde niet toegestaan, update interval dient minimaal 2 en maximaal 672 uur te zijn.";
                }

                return m_Error;
            }
        }
        #endregion

        /// <summary>
        /// Refreshes IsCollectionNameValid from the current TargetZalroNorCollection without going
        /// through the indexer; the bool result of the check is discarded.
        /// </summary>
        public void Validate()
        {
            CollectionNameValid();
        }

        /// <summary>
        /// Sets the flag false first and true only on a match, so a valid name raises
        /// IsCollectionNameValid twice per call. The pattern accepts one or more ASCII letters,
        /// digits, underscores or hyphens and nothing else: "sales_2024-q1" passes, "sales data"
        /// and "" fail. Without multiline options $ also matches before one final newline, so
        /// "abc\n" passes.
        /// </summary>
        private bool CollectionNameValid()
        {
            IsCollectionNameValid = false;
            m_CollectionNameRegEx = new Regex(@"^[A-Za-z_0-9-]+$");
            if (!String.IsNullOrEmpty(TargetZalroNorCollection) && m_CollectionNameRegEx.IsMatch(TargetZalroNorCollection))
            {
                IsCollectionNameValid = true;
            }

            return IsCollectionNameValid;
        }

        /// <summary>
        /// Checks if the update interval is within limits
        /// </summary>
        /// <returns>True if valid</returns>
        private bool IsUpdateIntervalValid()
        {
            // Worked cases with IsBackgroundUpdateable true: 1 and 673 fail, 2 and 672 pass; with
            // it false, 0, the default for a new instance, passes.
            bool valid = true;

            if(IsBackgroundUpdateable)
            {
                // Accepts 2 through 672 inclusive, as the message says. Frequency is only checked
                // when background update is on.
                if(UpdateFrequency < 2 || UpdateFrequency > 672)
                {
                    valid = false;
                }
            }

            return valid;
        }
    }    
}
