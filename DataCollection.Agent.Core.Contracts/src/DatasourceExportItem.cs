/*
 * Holds one report-export configuration as a bindable object: each public property setter stores
 * its value in a private field and then raises PropertyChanged with the property's name through
 * NotifyPropertyChanged. Setting PostProcessData to true also rewrites the export option and
 * export location through their own setters, so listeners see three change events. The constructor
 * gives each instance a fresh id, a UTC start time and an empty parameter collection.
 * IDataErrorInfo is served by the string indexer, which validates UpdateFrequency against
 * IsBackgroundDownloadable and leaves its message in a shared field that the Error property
 * returns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DataCollection.Agent.Core.Contracts
{
    public class DatasourceExportItem : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Each of these backing fields is assigned only inside its own property setter, so every
        /// write from within the class still goes through change notification; NextDownloadOn and
        /// DownloadFinishedOn stay at DateTime.MinValue until set.
        /// </summary>
        private Guid m_DataSourceExportId;
        private string m_DataSourceExportName;
        private string m_ReportName;
        private string m_ReportPath;
        private string m_JaspersoftExportOption;
        private string m_JaspersoftExportLocation;
        private bool m_PostProcessData;
        private string m_SaveExtension;
        /// <summary>
        /// Assigning a new collection raises SaveExtensionParameters; adding or removing items is
        /// reported only by the ObservableCollection's own CollectionChanged event, and edits to
        /// one item by that item's PropertyChanged, not by this class.
        /// </summary>
        private ObservableCollection<SaveExtensionParameter> m_SaveExtensionParameters;
        private bool m_IsBackgroundDownloadable;
        private int m_UpdateFrequency;
        private DateTime m_DownloadStartOn;
        private DateTime m_NextDownloadOn;
        private string m_LastResult;
        private string m_DownloadBlobname;
        private DateTime m_DownloadFinishedOn;
        private bool m_DownloadableEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public Guid DataSourceExportId
        {
            get
            {
                return m_DataSourceExportId;
            }
            set
            {
                m_DataSourceExportId = value;
                NotifyPropertyChanged("DataSourceExportId");
            }
        }

        [DataMember]
        public string DataSourceExportName
        {
            get
            {
                return m_DataSourceExportName;
            }
            set
            {
                m_DataSourceExportName = value;

                NotifyPropertyChanged("DataSourceExportName");
            }
        }

        [DataMember]
        public string ReportName
        {
            get
            {
                return m_ReportName;
            }
            set
            {
                m_ReportName = value;
                NotifyPropertyChanged("ReportName");
            }
        }

        [DataMember]
        public string ReportPath
        {
            get
            {
                return m_ReportPath;
            }
            set
            {
                m_ReportPath = value;
                NotifyPropertyChanged("ReportPath");
            }
        }

        [DataMember]
        public string JaspersoftExportOption
        {
            get
            {
                return m_JaspersoftExportOption;
            }
            set
            {
                m_JaspersoftExportOption = value;
                NotifyPropertyChanged("JaspersoftExportOption");
            }
        }

        [DataMember]
        public string JaspersoftExportLocation
        {
            get
            {
                return m_JaspersoftExportLocation;
            }
            set
            {
                m_JaspersoftExportLocation = value;
                NotifyPropertyChanged("JaspersoftExportLocation");
            }
        }

        [DataMember]
        public bool PostProcessData
        {
            get
            {
                return m_PostProcessData;
            }
            set
            {
                m_PostProcessData = value;
                NotifyPropertyChanged("PostProcessData");

                // Only the true case cascades; setting false leaves the current export option and
                // location as they were. The PostProcessData event is raised before the two
                // cascaded ones, so a listener reacting to it still sees the old option and
                // location.
                if(value)
                {
                    JaspersoftExportOption = "csv";             // voor post-processing enkel nog csv supporting
                    JaspersoftExportLocation = string.Empty;    // lege string geeft aan dat het niet nodig is (omdat maar 1 exportbron)
                }
            }
        }

        [DataMember]
        public string SaveExtension
        {
            get
            {
                return m_SaveExtension;
            }
            set
            {
                m_SaveExtension = value;
                NotifyPropertyChanged("SaveExtension");
            }
        }

        [DataMember]
        public ObservableCollection<SaveExtensionParameter> SaveExtensionParameters
        {
            get
            {
                return m_SaveExtensionParameters;
            }
            set
            {
                m_SaveExtensionParameters = value;
                NotifyPropertyChanged("SaveExtensionParameters");
            }
        }

        [DataMember]
        public bool IsBackgroundDownloadable
        {
            get
            {
                return m_IsBackgroundDownloadable;
            }
            set
            {
                m_IsBackgroundDownloadable = value;
                NotifyPropertyChanged("IsBackgroundDownloadable");
            }
        }

        /// <summary>
        /// Carries no DataMember attribute, unlike the surrounding properties, and takes no part in
        /// the validation below.
        /// </summary>
        public bool DownloadableEnabled
        {
            get
            {
                return m_DownloadableEnabled;
            }
            set
            {
                m_DownloadableEnabled = value;
                NotifyPropertyChanged("DownloadableEnabled");
            }
        }

        /// <summary>
        /// Stored unchecked; the range is applied only by the indexer, and its outcome depends on
        /// IsBackgroundDownloadable as well as on this value.
        /// </summary>
        [DataMember]
        public int UpdateFrequency
        {
            get
            {
                return m_UpdateFrequency;
            }
            set
            {
                m_UpdateFrequency = value;
                NotifyPropertyChanged("UpdateFrequency");
            }
        }

        [DataMember]
        public DateTime DownloadStartOn
        {
            get
            {
                return m_DownloadStartOn;
            }
            set
            {
                m_DownloadStartOn = value;
                NotifyPropertyChanged("DownloadStartOn");
            }
        }

        [DataMember]
        public DateTime NextDownloadOn
        {
            get
            {
                return m_NextDownloadOn;
            }
            set
            {
                m_NextDownloadOn = value;
                NotifyPropertyChanged("NextDownloadOn");
            }
        }
        
        [DataMember]
        public string DownloadBlobname
        {
            get
            {
                return m_DownloadBlobname;
            }
            set
            {
                m_DownloadBlobname = value;
                NotifyPropertyChanged("DownloadBlobname");
            }
        }

        [DataMember]
        public DateTime DownloadFinishedOn
        {
            get
            {
                return m_DownloadFinishedOn;
            }
            set
            {
                m_DownloadFinishedOn = value;
                NotifyPropertyChanged("DownloadFinishedOn");
            }
        }

        [DataMember]
        public string LastResult
        {
            get
            {
                return m_LastResult;
            }
            set
            {
                m_LastResult = value;
                NotifyPropertyChanged("LastResult");
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// Returns whatever the last indexer call left in m_Error, so it reflects only the most
        /// recently queried column, and is empty before any query.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }
        #endregion

        /// <summary>
        /// When no handler is attached the event field is null and nothing is raised; names are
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

        /// <summary>
        /// Only ever assigned string.Empty or a fixed message, so Error and the indexer never
        /// return null.
        /// </summary>
        private string m_Error = string.Empty;

        /// <summary>
        /// Writes go through the setters, so PropertyChanged fires for all three properties if a
        /// handler is attached. Every new instance gets a distinct id, DownloadStartOn takes the
        /// current UTC time, and SaveExtensionParameters starts as an empty collection rather than
        /// null.
        /// </summary>
        public DatasourceExportItem()
        {
            DataSourceExportId = Guid.NewGuid();
            DownloadStartOn = DateTime.UtcNow;
            SaveExtensionParameters = new ObservableCollection<SaveExtensionParameter>();
        }

        #region IDataErrorInfo

        /// <summary>
        /// Resets the shared error first, then checks only the "UpdateFrequency" column; any other
        /// name, including null, returns an empty string. Example: with IsBackgroundDownloadable
        /// true and UpdateFrequency 1, querying "UpdateFrequency" returns the message and also
        /// leaves it in Error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                m_Error = string.Empty;

                if (columnName == "UpdateFrequency" && !IsUpdateIntervalValid())
                {
                    m_Error = "Waarde niet toegestaan, update interval dient minimaal 2 en maximaal 672 uur te zijn.";
                }

                return m_Error;
            }
        }
        #endregion

        /// <summary>
        /// Checks if the update interval is within limits
        /// </summary>
        /// <returns>True if valid</returns>
        private bool IsUpdateIntervalValid()
        {
            // Worked cases with IsBackgroundDownloadable true: 1 or 673 gives false, 2 or 672
            // gives true; with it false even 0, the default for a new instance, gives true.
            bool valid = true;

            if (IsBackgroundDownloadable)
            {
                // Accepts 2 through 672 inclusive, as the message says. Only checked when
                // background download is on.
                if (UpdateFrequency < 2 || UpdateFrequency > 672)
                {
                    valid = false;
                }
            }

            return valid;
        }
    }
}
