/*
 * View model behind the import window. The constructor wires the commands and reads the tenant
 * settings, available data providers and connection templates; the user then edits one
 * DatasourceConfigurationItem by hand, by picking a template or by loading an XML file. Connect
 * fetches the data source list, Preview runs the configured query off the UI thread and shows the
 * rows in a dialog, and Import sends the configuration for processing. Import runs only once
 * Connect has reached its end without an exception and while the collection name validates. Each
 * operation raises IsWorking while it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using DataCollection.Agent.Host.StandAloneImport.Model;
using DataCollection.Agent.Host.StandAloneImport.Resources;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Configuration;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DataCollection.Agent.Host.StandAloneImport.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        #region Members
        /// <summary>
        /// One service instance is shared by all commands: Connect, GetDataSources, GetPreviewData
        /// and ProcessDataSourceItem are all called on it.
        /// </summary>
        private DataCollectionAgentService m_DataCollectionAgentService = new DataCollectionAgentService();

        public const string TenantNamePropertyName = "TenantName";
        private string m_TenantName = string.Empty;

        public const string TenantApiKeyPropertyName = "TenantApiKey";
        private string m_TenantApiKey = string.Empty;

        public const string DataProvidersAvailablePropertyName = "DataProvidersAvailable";
        private Dictionary<string, string> m_DataProviderAvailable = new Dictionary<string, string>();

        public const string DataSourceCollectionsPropertyName = "DataSourceCollections";
        private List<DatasourceItem> m_DataSourceCollections = new List<DatasourceItem>();

        public const string DatasourceConfigurationPropertyName = "DatasourceConfiguration";
        /// <summary>
        /// The single configuration being edited; template selection, the load and save menu items,
        /// Preview and Import all use this instance.
        /// </summary>
        private DatasourceConfigurationItem m_DatasourceConfiguration = new DatasourceConfigurationItem();

        public const string PreviewDataPropertyName = "PreviewData";
        /// <summary>
        /// Non-null only while the preview dialog is open: Preview sets it just before showing the
        /// dialog and clears it when the dialog closes.
        /// </summary>
        private DataTable m_PreviewData = null;

        public const string IsWorkingPropertyName = "IsWorking";
        private bool m_IsWorking = false;

        public const string IsConnectedPropertyName = "IsConnected";
        private bool m_IsConnected = false;

        public const string TemplateItemsPropertyName = "TemplateItems";
        private ObservableCollection<TemplateItem> m_TemplateItems = new ObservableCollection<TemplateItem>();

        public const string SelectedTemplateItemPropertyName = "SelectedTemplateItem";
        private TemplateItem m_SelectedTemplateItem;

        public const string TemplateInformationPropertyName = "TemplateInformation";
        /// <summary>
        /// LoadTemplates replaces this with "name (version)" from the template file, or with a
        /// resource message when the loader returns null.
        /// </summary>
        private string m_TemplateInformation = "Unknown";

        #endregion

        #region Properties
        /// <summary>
        /// Gets the MenuItemLoadCommand.
        /// </summary>
        public RelayCommand MenuItemLoadCommand { get; private set; }

        /// <summary>
        /// Gets the MenuItemSaveCommand.
        /// </summary>
        public RelayCommand MenuItemSaveCommand { get; private set; }

        /// <summary>
        /// Gets the MenuItemExitCommand.
        /// </summary>
        public RelayCommand<Window> MenuItemExitCommand { get; private set; }

        /// <summary>
        /// Gets the ConnectCommand.
        /// </summary>
        public RelayCommand ConnectCommand { get; private set; }

        /// <summary>
        /// Gets the PreviewCommand.
        /// </summary>
        public RelayCommand PreviewCommand { get; private set; }

        /// <summary>
        /// Gets the ImportCommand.
        /// </summary>
        public RelayCommand ImportCommand { get; private set; }

        /// <summary>
        /// Gets the TenantName property.
        /// </summary>
        public string TenantName
        {
            get
            {
                return m_TenantName;
            }

            set
            {
                if (m_TenantName == value)
                {
                    return;
                }

                m_TenantName = value;
                RaisePropertyChanged(TenantNamePropertyName);
            }
        }

        /// <summary>
        /// Gets the TenantApiKey property.
        /// </summary>
        public string TenantApiKey
        {
            get
            {
                return m_TenantApiKey;
            }

            set
            {
                if (m_TenantApiKey == value)
                {
                    return;
                }

                m_TenantApiKey = value;
                RaisePropertyChanged(TenantApiKeyPropertyName);
            }
        }

        /// <summary>
        /// Gets the DataProvidersAvailable property.
        /// </summary>
        public Dictionary<string, string> DataProvidersAvailable
        {
            get
            {
                return m_DataProviderAvailable;
            }

            set
            {
                if (m_DataProviderAvailable == value)
                {
                    return;
                }

                m_DataProviderAvailable = value;
                RaisePropertyChanged(DataProvidersAvailablePropertyName);
            }
        }

        /// <summary>
        /// Gets the DataSourceCollections property.
        /// </summary>
        public List<DatasourceItem> DataSourceCollections
        {
            get
            {
                return m_DataSourceCollections;
            }

            set
            {
                if (m_DataSourceCollections == value)
                {
                    return;
                }

                m_DataSourceCollections = value;
                RaisePropertyChanged(DataSourceCollectionsPropertyName);
            }
        }

        private List<DataSourceResourceItem> DataSourceResourceItems { get; set; }

        /// <summary>
        /// Gets the DatasourceConfiguration property.
        /// </summary>
        public DatasourceConfigurationItem DatasourceConfiguration
        {
            get
            {
                return m_DatasourceConfiguration;
            }

            set
            {
                if (m_DatasourceConfiguration == value)
                {
                    return;
                }

                m_DatasourceConfiguration = value;
                RaisePropertyChanged(DatasourceConfigurationPropertyName);
            }
        }

        /// <summary>
        /// Gets the PreviewData property.
        /// </summary>
        public DataTable PreviewData
        {
            get
            {
                return m_PreviewData;
            }

            set
            {
                if (m_PreviewData == value)
                {
                    return;
                }

                m_PreviewData = value;
                RaisePropertyChanged(PreviewDataPropertyName);
            }
        }

        /// <summary>
        /// Gets the IsWorking property.
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return m_IsWorking;
            }

            set
            {
                if (m_IsWorking == value)
                {
                    return;
                }

                m_IsWorking = value;
                RaisePropertyChanged(IsWorkingPropertyName);
            }
        }

        /// <summary>
        /// Gets the IsConnected property.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return m_IsConnected;
            }

            set
            {
                if (m_IsConnected == value)
                {
                    return;
                }

                m_IsConnected = value;
                RaisePropertyChanged(IsConnectedPropertyName);
            }
        }

        /// <summary>
        /// Gets the TemplateItems property.
        /// </summary>
        public ObservableCollection<TemplateItem> TemplateItems
        {
            get
            {
                return m_TemplateItems;
            }

            set
            {
                if (m_TemplateItems == value)
                {
                    return;
                }

                m_TemplateItems = value;
                RaisePropertyChanged(TemplateItemsPropertyName);
            }
        }

        /// <summary>
        /// Gets the SelectedTemplateItem property.
        /// </summary>
        public TemplateItem SelectedTemplateItem
        {
            get
            {
                return m_SelectedTemplateItem;
            }

            set
            {
                if (m_SelectedTemplateItem == value)
                {
                    return;
                }

                m_SelectedTemplateItem = value;
                RaisePropertyChanged(SelectedTemplateItemPropertyName);

                // Choosing a template copies its connection string, provider and select statement
                // into the configuration, which writes them through to the wrapped item;
                // collection name and index fields stay as they are, and a null selection changes
                // nothing.
                if (m_SelectedTemplateItem != null)
                {
                    this.DatasourceConfiguration.ConnectionString = m_SelectedTemplateItem.ConnectionString;
                    this.DatasourceConfiguration.DataProvider = m_SelectedTemplateItem.ProviderName;
                    this.DatasourceConfiguration.SelectStatement = m_SelectedTemplateItem.SelectStatement;
                }
            }
        }

        /// <summary>
        /// Gets the TemplateInformation property.
        /// </summary>
        public string TemplateInformation
        {
            get
            {
                return m_TemplateInformation;
            }

            set
            {
                if (m_TemplateInformation == value)
                {
                    return;
                }

                m_TemplateInformation = value;
                RaisePropertyChanged(TemplateInformationPropertyName);
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            // RelayCommand runs each handler on the calling thread; the async handlers return at
            // their first await, so the UI stays responsive while the service works.
            MenuItemLoadCommand = new RelayCommand(LoadConfiguration);
            MenuItemSaveCommand = new RelayCommand(SaveConfiguration);
            MenuItemExitCommand = new RelayCommand<Window>(Exit);
            ConnectCommand = new RelayCommand(Connect);
            PreviewCommand = new RelayCommand(Preview);
            ImportCommand = new RelayCommand(Import);

            // Runs during construction, before any command can fire, and blocks until the provider
            // list and templates are read.
            Load();
        }

        private void Load()
        {
            this.IsWorking = true;

            // AppSettings returns null for a missing key, so an absent setting leaves the property
            // null rather than empty.
            this.TenantApiKey = ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"];
            this.TenantName = ConfigurationManager.AppSettings["DataCollection.Tenant"];

            this.DataProvidersAvailable = m_DataCollectionAgentService.GetDataProviders();
            this.DataProvidersAvailable = DataProviders.Get();

            this.LoadTemplates();

            this.IsWorking = false;
        }

        private void LoadTemplates()
        {
            TemplateItems.Clear();

            // The "None" entry always comes first; selecting it copies empty strings into
            // connection string, provider and select statement.
            TemplateItems.Add(new TemplateItem("None", string.Empty, string.Empty, string.Empty));

            DatasourceTemplates dataTemplates = new DatasourceTemplates();

            var templates = dataTemplates.Load("templates.json");

            // A null result falls to the resource message below and leaves only the "None" entry
            // in the list.
            if (templates != null)
            {
                // For example, a template set named Default with version 1.2 shows as "Default
                // (1.2)".
                this.TemplateInformation = string.Format("{0} ({1})", templates.Name, templates.Version);
                foreach (var item in templates.Items)
                {
                    TemplateItems.Add(item);
                }
            }
            else
            {
                this.TemplateInformation = DataCollection.Agent.Host.StandAloneImport.Resources.Resource.NoOrIncorrectTemplateFile;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// An exception escaping an async void method would be rethrown on the UI dispatcher, so
        /// the try below catches everything from the settings save through the fetch and reports it
        /// in a message box.
        /// </summary>
        private async void Connect()
        {
            this.IsWorking = true;

            try
            {
                // The in-memory app settings are read-only, so the typed tenant and key are saved
                // into the program's config file and its app settings are re-read before Connect;
                // the service then reads the typed values.
                Configuration MyConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // If the key is absent from the config file, Settings returns null and setting
                // Value throws; the catch below reports that.
                MyConfiguration.AppSettings.Settings["DataCollection.Tenant.APIKey"].Value = this.TenantApiKey;
                MyConfiguration.AppSettings.Settings["DataCollection.Tenant"].Value = this.TenantName;
                MyConfiguration.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");

                m_DataCollectionAgentService.Connect();

                // Emptied before the fetch so the view does not keep showing sources from an
                // earlier connection while the new ones load.
                this.DataSourceCollections = new List<DatasourceItem>();

                // GetDataSources runs on a thread-pool thread; the await resumes on the UI thread,
                // so the assignment and message box below run there.
                ServiceResult<List<DatasourceItem>> result = await Task.Run(() =>
                {
                    return m_DataCollectionAgentService.GetDataSources();
                });

                // Code 0 means success; any other code shows the service's message and leaves the
                // list empty.
                if (result.ErrorCode == 0)
                {
                    this.DataSourceCollections = result.Data;
                }
                else
                {
                    MessageBox.Show(result.ErrorMessage, "Error Connecting...", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Reached after either branch above as long as nothing threw; Import checks this
                // flag.
                this.IsConnected = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Connecting...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.IsWorking = false;
            }
        }

        /// <summary>
        /// Fetches preview rows for the current configuration on a background thread, then shows
        /// them in a modal window; a thrown exception becomes a result with a non-zero code, so one
        /// branch reports every failure.
        /// </summary>
        private async void Preview()
        {
            this.IsWorking = true;
            // Declared outside the lambda so the background task can assign it and the code after
            // the await can read it.
            ServiceResult<DataTable> result = null;

            try
            {
                //Load Preview Data
                await Task.Run(() =>
                {
                    result = m_DataCollectionAgentService.GetPreviewData(this.DatasourceConfiguration.Object);
                });
                
            }
            catch(Exception ex)
            {
                // An exception thrown inside Task.Run is rethrown at the await and turned here
                // into a result with code 8.
                result = new ServiceResult<DataTable>();
                result.ErrorCode = 8;
                result.ErrorMessage = ex.Message;

            }
            finally
            {
                // Cleared here, before the dialog opens, so the busy state does not stay on while
                // the user looks at the preview.
                this.IsWorking = false;
            }

            // result stays null only when the service itself returned null; then nothing is shown.
            if (result != null)
            {
                if(result.ErrorCode == 0)
                {
                    //Set preview data
                    this.PreviewData = result.Data;

                    //Remove any characters not allowed in DataTable names (eg. '(' or ')' characters)
                    DataColumnCollection colCollection = this.PreviewData.Columns;

                    // Each column whose text Helper.CheckParanthesis does not accept gets every
                    // '(' and ')' replaced by '-': "Total(EUR)" becomes "Total-EUR-".
                    for (int columnIndex = 0; columnIndex < colCollection.Count; columnIndex++)
                    {
                        if (!Helper.CheckParanthesis(colCollection[columnIndex].ToString())) //Checking for paranthesis
                        {
                            string modifiedString = colCollection[columnIndex].ToString().Replace('(', '-').Replace(')', '-');
                            colCollection[columnIndex].ColumnName = modifiedString;
                        }
                    }

                    //Open preview window
                    PreviewDataWindow win = new PreviewDataWindow();
                    try
                    {
                        // ShowDialog returns only when the window is closed, so the finally below
                        // runs after the preview has been seen.
                        win.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error in preview data", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        // Clearing drops the table and makes the next preview raise a change even
                        // if the same table object comes back.
                        this.PreviewData = null;
                    }
                    
                }
                else
                {
                    MessageBox.Show(result.ErrorMessage, "Error retrieving preview data", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }


        /// <summary>
        /// Refuses to run unless Connect has completed and the collection name passed validation;
        /// that second flag is set only by the configuration's indexer.
        /// </summary>
        private async void Import()
        {
            if (this.IsConnected && this.DatasourceConfiguration.IsCollectionNameValid)
            {
                this.IsWorking = true;

                ServiceResult<bool> result = null;
                try
                {
                    result = await m_DataCollectionAgentService.ProcessDataSourceItem(this.DatasourceConfiguration.Object, true);
                }
                catch (Exception ex)
                {
                    // A thrown exception is mapped to error code 8, as in the preview, so the
                    // error branch below reports it.
                    result = new ServiceResult<bool>();
                    result.SetError(8, ex.Message);
                }

                if (result.ErrorCode != 0)
                {
                    string error = result.ErrorMessage;

                    // An explanation from the service is appended after the message: "Import
                    // failed" with "Table missing" shows as "Import failed. Table missing".
                    if (!string.IsNullOrEmpty(result.ErrorMessageExplain))
                    {
                        error = string.Format("{0}. {1}", result.ErrorMessage, result.ErrorMessageExplain);
                    }

                    MessageBox.Show(error, "Error importing data", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Not in a finally, yet still reached on a service exception, because the catch
                // above turns it into an error result.
                this.IsWorking = false;
            }
            else
            {
                MessageBox.Show(string.Format("There are validation errors.\nPlease solve and try to save again.", "", ""), "Datasource errors", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// On confirmation the file is loaded into the existing DatasourceConfiguration instance
        /// rather than a new one, so bindings to that instance stay valid.
        /// </summary>
        private void LoadConfiguration()
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.DefaultExt = ".xml";
            fileDialog.Filter = "DataCollection Configuration (.xml)|*.xml";
            fileDialog.Multiselect = false;

            // ShowDialog returns bool?, so comparing with true treats both cancel and null as no
            // choice.
            if (fileDialog.ShowDialog() == true)
            {
                this.DatasourceConfiguration.Load(fileDialog.FileName);
            }
        }

        private void SaveConfiguration()
        {
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.DefaultExt = ".xml";
            fileDialog.Filter = "DataCollection Configuration (.xml)|*.xml";

            if (fileDialog.ShowDialog() == true)
            {
                // The file receives the wrapped item, so validation state, which lives only in the
                // wrapper, is not written.
                this.DatasourceConfiguration.Save(fileDialog.FileName);
            }
        }

        /// <summary>
        /// The window arrives as the command parameter; closing the main window fires its Closing
        /// handler, which calls ViewModelLocator.Cleanup.
        /// </summary>
        private void Exit(Window obj)
        {
            obj.Close();
        }


        #endregion

    }
}
