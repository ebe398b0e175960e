using GalaSoft.MvvmLight;

namespace DataCollection.Agent.Host.StandAloneImport.Model
{
    /// <summary>
    /// Each setter skips unchanged values, so a bound view only hears of real changes; assigning
    /// the same string twice raises PropertyChanged once.
    /// </summary>
    internal class DataSourceResourceItem : ObservableObject
    {
        #region DataProviderName
        /// <summary>
        /// The <see cref="DataProviderName" /> property's name.
        /// </summary>
        public const string DataProviderNamePropertyName = "DataProviderName";

        /// <summary>
        /// Fields start as empty strings, so a new item shows blank text rather than null until a
        /// value is assigned; setting null later is still allowed and raises a change.
        /// </summary>
        private string m_DataProviderName = string.Empty;
        /// <summary>
        /// Sets and gets the DataProviderName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string DataProviderName
        {
            get
            {
                return m_DataProviderName;
            }

            set
            {
                // String equality here is ordinal and case-sensitive, so changing only the letter
                // case still counts as a change and notifies.
                if (m_DataProviderName == value)
                {
                    return;
                }

                m_DataProviderName = value;
                // The name passed must match the property exactly, or bindings listening for
                // "DataProviderName" never refresh; keep the constant in step if the property is
                // renamed.
                RaisePropertyChanged(DataProviderNamePropertyName);
            }
        }
        #endregion
        #region DisplayName
        /// <summary>
        /// The <see cref="DisplayName" /> property's name.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        private string m_DisplayName = string.Empty;
        /// <summary>
        /// Sets and gets the DisplayName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }

            set
            {
                if (m_DisplayName == value)
                {
                    return;
                }

                m_DisplayName = value;
                RaisePropertyChanged(DisplayNamePropertyName);
            }
        }
        #endregion
        #region ConnectionString
        /// <summary>
        /// The <see cref="ConnectionString" /> property's name.
        /// </summary>
        public const string ConnectionStringPropertyName = "ConnectionString";

        private string m_ConnectionString = string.Empty;
        /// <summary>
        /// Sets and gets the ConnectionString property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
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

                // The field is written before the event is raised, so handlers reading
                // ConnectionString see the new value.
                m_ConnectionString = value;
                RaisePropertyChanged(ConnectionStringPropertyName);
            }
        }
        #endregion
        #region SelectStatement
        /// <summary>
        /// The <see cref="SelectStatement" /> property's name.
        /// </summary>
        public const string SelectStatementPropertyName = "SelectStatement";

        private string m_SelectStatement = string.Empty;
        /// <summary>
        /// Sets and gets the SelectStatement property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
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

                // Nothing checks the statement's text; any string, including an empty one, is
                // stored and announced as it is.
                m_SelectStatement = value;
                RaisePropertyChanged(SelectStatementPropertyName);
            }
        }
        #endregion
    }
}
