/*
 * Backs the main WPF window of the data collection agent. It holds the data source configurations,
 * export items, save extensions and data providers that the view binds to, and turns each user
 * command into calls on DataCollectionAgentServiceClient. Methods that talk to the service each
 * create their own client and catch the errors themselves, most of them showing a MessageBox
 * instead of rethrowing. Loaded must run first: it checks that a client can open, then fills the
 * bound collections and the save-extension parameter cache in a fixed order. The
 * SelectedDataSourceExportItem setter drives the SelectedSaveExtension setter, which reads that
 * cache to copy parameter names onto the selected export item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Contracts;
using System.Windows;
using DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService;
using DataCollection.Agent.Host.WpfApplication.Resources;
using System.Data;
using GalaSoft.MvvmLight.Messaging;

namespace DataCollection.Agent.Host.WpfApplication.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The <see cref="DataSourceConfigurationItems" /> property's name.
        /// </summary>
        public const string DataSourceConfigurationItemsPropertyName = "DataSourceConfigurationItems";

        /// <summary>
        /// LoadDataSourceItems replaces this with a fresh collection on each run, and bound views
        /// pick up the new instance through the PropertyChanged raised by the setter.
        /// </summary>
        private ObservableCollection<ZalroNorDataSourceConfigurationItem> m_DataSourceConfigurationItems;

        /// <summary>
        /// The <see cref="SelectedZalroNorDataSourceConfigurationItem" /> property's name.
        /// </summary>
        public const string SelectedZalroNorDataSourceConfigurationItemPropertyName = "SelectedZalroNorDataSourceConfigurationItem";

        /// <summary>
        /// Sync, Preview and Remove act on this item. AddDataSourceItem sets it to the new item,
        /// and RemoveDataSourceItem resets it to null.
        /// </summary>
        private ZalroNorDataSourceConfigurationItem m_SelectedZalroNorDataSourceConfigurationItem;

        /// <summary>
        /// The <see cref="DataProvidersAvailable" /> property's name.
        /// </summary>
        public const string DataProvidersAvailablePropertyName = "DataProvidersAvailable";

        /// <summary>
        /// The constructor starts this as an empty dictionary, so bindings see no providers until
        /// GetDataProvidersAsync completes and the setter replaces it.
        /// </summary>
        private Dictionary<string, string> m_DataProviderAvailable;

        /// <summary>
        /// The <see cref="PreviewData" /> property's name.
        /// </summary>
        public const string PreviewDataPropertyName = "PreviewData";

        /// <summary>
        /// Holds a table only while the preview window is open: PreviewDataSourceItem sets it
        /// before ShowDialog and sets it back to null afterwards.
        /// </summary>
        private DataTable m_PreviewData;

        /// <summary>
        /// The <see cref="DataSourceCollections" /> property's name.
        /// </summary>
        public const string DataSourceCollectionsPropertyName = "DataSourceCollections";

        /// <summary>
        /// LoadDataSourceItems appends to this when the service reports error code 0. That method
        /// does not clear it first.
        /// </summary>
        private ObservableCollection<DatasourceItem> m_DataSourceCollections = new ObservableCollection<DatasourceItem>();

        /// <summary>
        /// The <see cref="IsWorking" /> property's name.
        /// </summary>
        public const string IsWorkingPropertyName = "IsWorking";

        /// <summary>
        /// Set to true by Loaded and PreviewDataSourceItem for the length of their work.
        /// </summary>
        private bool m_IsWorking = false;

        /// <summary>
        /// The <see cref="DatasourceExportItems" /> property's name.
        /// </summary>
        public const string DatasourceExportItemsPropertyName = "DatasourceExportItems";

        /// <summary>
        /// The <see cref="SelectedDataSourceExportItem" /> property's name.
        /// </summary>
        public const string SelectedDataSourceExportItemPropertyName = "SelectedDataSourceExportItem";

        /// <summary>
        /// LoadExportItems clears and refills this same instance rather than replacing it.
        /// </summary>
        private ObservableCollection<DatasourceExportItem> m_DatasourceExportItems = new ObservableCollection<DatasourceExportItem>();

        /// <summary>
        /// Changing this selection also updates SelectedSaveExtension, through the setter below.
        /// </summary>
        private DatasourceExportItem m_SelectedDataSourceExportItem;

        /// <summary>
        /// The <see cref="SaveExtensions" /> property's name.
        /// </summary>
        public const string SaveExtensionsPropertyName = "SaveExtensions";

        /// <summary>
        /// The <see cref="SelectedSaveExtension" /> property's name.
        /// </summary>
        public const string SelectedSaveExtensionPropertyName = "SelectedSaveExtension";

        /// <summary>
        /// Holds the names returned by GetSaveExtensionsAsync. After a successful
        /// LoadSaveProviders, each name is also a key in the parameter cache.
        /// </summary>
        private ObservableCollection<string> m_SaveExtensions = new ObservableCollection<string>();

        /// <summary>
        /// String.Empty stands for no extension here. The export selection setter writes it when
        /// nothing is selected, and the parameter copy in the setter skips it.
        /// </summary>
        private string m_SelectedSaveExtension = String.Empty;

        /// <summary>
        /// The <see cref="JaspersoftExportsOptions" /> property's name.
        /// </summary>
        public const string JaspersoftExportsOptionsPropertyName = "JaspersoftExportsOptions";

        /// <summary>
        /// InitJaspersoftExportsOptions fills this in place with fixed format names. A List gives
        /// no change notification, so adding entries raises nothing.
        /// </summary>
        private List<string> m_JaspersoftExportsOptions = new List<string>();

        /// <summary>
        /// Local property containing al available
        /// save providers and their parameters
        /// </summary>
        private Dictionary<string, List<SaveExtensionParameter>> m_SaveExtensionParameterCache = new Dictionary<string, List<SaveExtensionParameter>>();

        /// <summary>
        /// A collection of <see cref="ZalroNorDataSourceConfigurationItem" /> instances.
        /// </summary>
        public ObservableCollection<ZalroNorDataSourceConfigurationItem> DataSourceConfigurationItems
        {
            get
            {
                return m_DataSourceConfigurationItems;
            }
            set
            {
                // This is a reference comparison, so assigning the same collection instance again
                // is ignored and PropertyChanged fires only for a different instance.
                if (m_DataSourceConfigurationItems == value)
                {
                    return;
                }

                m_DataSourceConfigurationItems = value;
                RaisePropertyChanged(DataSourceConfigurationItemsPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="ZalroNorDataSourceConfigurationItem" />.
        /// </summary>
        public ZalroNorDataSourceConfigurationItem SelectedZalroNorDataSourceConfigurationItem
        {
            get
            {
                return m_SelectedZalroNorDataSourceConfigurationItem;
            }
            set
            {
                // The selection is compared by reference, so reselecting the same item raises no
                // change.
                if (m_SelectedZalroNorDataSourceConfigurationItem == value)
                {
                    return;
                }

                m_SelectedZalroNorDataSourceConfigurationItem = value;
                RaisePropertyChanged(SelectedZalroNorDataSourceConfigurationItemPropertyName);
            }
        }

        /// <summary>
        /// A collection of known Data Providers at client machine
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
        /// Gets or sets the Preview Data
        /// </summary>
        public DataTable PreviewData
        {
            get
            {
                return m_PreviewData;
            }
            set
            {
                // Setting null after a preview raises PropertyChanged, because the previous value
                // was a table.
                if (m_PreviewData == value)
                {
                    return;
                }

                m_PreviewData = value;
                RaisePropertyChanged(PreviewDataPropertyName);
            }
        }

        /// <summary>
        /// A collection of source collections
        /// </summary>
        public ObservableCollection<DatasourceItem> DataSourceCollections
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

        /// <summary>
        /// Reflects the state of this view
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return m_IsWorking;
            }
            set
            {
                // A plain flag, not a counter: one assignment of false clears the busy state, even
                // if another operation that set it to true is still running.
                if (m_IsWorking == value)
                {
                    return;
                }

                m_IsWorking = value;
                RaisePropertyChanged(IsWorkingPropertyName);
            }
        }

        /// <summary>
        /// Gets the LoadedCommand.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the AddDataSourceItemCommand.
        /// </summary>
        public RelayCommand AddDataSourceItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the RemoveDataSourceItemCommand.
        /// </summary>
        public RelayCommand RemoveDataSourceItemCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the MenuItemSaveCommand.
        /// </summary>
        public RelayCommand MenuItemSaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the MenuItemSyncCommand.
        /// </summary>
        public RelayCommand MenuItemSyncCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the MenuItemExitCommand.
        /// </summary>
        public RelayCommand<Window> MenuItemExitCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the SyncDataSourceItemsCommand.
        /// </summary>
        public RelayCommand SyncDataSourceItemsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the PreviewDataSourceItemCommand.
        /// </summary>
        public RelayCommand PreviewDataSourceItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the DatasourceExportSyncCommand.
        /// </summary>
        public RelayCommand DatasourceExportSyncCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// A collection of <see cref="DatasourceExportItem" /> instances.
        /// </summary>
        public ObservableCollection<DatasourceExportItem> DatasourceExportItems
        {
            get
            {
                return m_DatasourceExportItems;
            }
            set
            {
                if (m_DatasourceExportItems == value)
                {
                    return;
                }

                m_DatasourceExportItems = value;
                RaisePropertyChanged(DatasourceExportItemsPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the selected data source export item <see cref="DatasourceExportItem" />.
        /// </summary>
        public DatasourceExportItem SelectedDataSourceExportItem
        {
            get
            {
                return m_SelectedDataSourceExportItem;
            }
            set
            {
                // Comparison is by reference; the save extension is moved below only after the
                // item change has been announced.
                if (m_SelectedDataSourceExportItem == value)
                {
                    return;
                }

                m_SelectedDataSourceExportItem = value;
                RaisePropertyChanged(SelectedDataSourceExportItemPropertyName);
                // Pushes the item's extension into SelectedSaveExtension so the extension picker
                // follows the selection; with no selection it becomes String.Empty. That setter
                // returns early when the value is unchanged. So when moving between two items with
                // the same extension, the write-back and the parameter copy in that setter do not
                // run.
                SelectedSaveExtension = value != null ? value.SaveExtension : String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the save extensions.
        /// </summary>
        /// <value>The available save extensions.</value>
        public ObservableCollection<string> SaveExtensions
        {
            get
            {
                return m_SaveExtensions;
            }
            set
            {
                if (m_SaveExtensions == value)
                {
                    return;
                }

                m_SaveExtensions = value;
                RaisePropertyChanged(SaveExtensionsPropertyName);

            }
        }

        /// <summary>
        /// Gets or sets the selected save extension.
        /// </summary>
        /// <value>The selected save extension.</value>
        public string SelectedSaveExtension
        {
            get
            {
                return m_SelectedSaveExtension;
            }
            set
            {
                // String == compares ordinally. An unchanged value returns here, before the
                // write-back to the selected item and before any parameters are copied.
                if (m_SelectedSaveExtension == value)
                {
                    return;
                }

                m_SelectedSaveExtension = value;
                RaisePropertyChanged(SelectedSaveExtensionPropertyName);
                // When the selection has been cleared, the new value is only stored and announced,
                // because there is no item to update.
                if (SelectedDataSourceExportItem == null)
                {
                    return;
                }

                // Writes the choice back, so the extension picked in the view becomes the item's
                // SaveExtension and is sent with the next export save.
                SelectedDataSourceExportItem.SaveExtension = m_SelectedSaveExtension;

                // Update the save extension parameters of the currently selected ReportItem.
                // by copying the cached parameters from it's save provider reference. Only when not already available.
                if (!String.IsNullOrEmpty(m_SelectedSaveExtension) && m_SaveExtensionParameterCache.ContainsKey(m_SelectedSaveExtension))
                {
                    // The cache entries come from LoadSaveProviders and carry only names with
                    // default values, and an empty or uncached extension adds nothing. Example:
                    // the cache maps X to A and B, and the item already has A; choosing X adds
                    // only B.
                    foreach (SaveExtensionParameter MySaveExtensionParameter in m_SaveExtensionParameterCache[m_SelectedSaveExtension])
                    {
                        // Parameters are matched by name, so values an item already holds are
                        // never overwritten or duplicated. Each item gets its own copy, so two items
                        // that pick the same extension keep their own values.
                        if (!SelectedDataSourceExportItem.SaveExtensionParameters.Any(x => x.Name == MySaveExtensionParameter.Name))
                        {
                            SelectedDataSourceExportItem.SaveExtensionParameters.Add(new SaveExtensionParameter { Name = MySaveExtensionParameter.Name, Value = MySaveExtensionParameter.Value });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the jaspersoft exports options.
        /// </summary>
        /// <value>The jaspersoft exports options.</value>
        public List<string> JaspersoftExportsOptions
        {
            get
            {
                return m_JaspersoftExportsOptions;
            }
            set
            {
                if (m_JaspersoftExportsOptions == value)
                {
                    return;
                }

                m_JaspersoftExportsOptions = value;
                RaisePropertyChanged(JaspersoftExportsOptionsPropertyName);
            }
        }

        /// <summary>
        /// Gets the AddExportItemCommand.
        /// </summary>
        public RelayCommand AddExportItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the RemoveExportItemCommand.
        /// </summary>
        public RelayCommand RemoveExportItemCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            // The view binds to the commands created here. Data is fetched only by Loaded, so
            // nothing appears until the view fires LoadedCommand.
            LoadedCommand = new RelayCommand(Loaded);
            // Empty placeholders give bindings a non-null source before Loaded runs;
            // LoadDataSourceItems later replaces this collection.
            DataSourceConfigurationItems = new ObservableCollection<ZalroNorDataSourceConfigurationItem>();
            DataProvidersAvailable = new Dictionary<string, string>();

            DatasourceExportSyncCommand = new RelayCommand(DatasourceExportSync);

            AddDataSourceItemCommand = new RelayCommand(AddDataSourceItem);
            RemoveDataSourceItemCommand = new RelayCommand(RemoveDataSourceItem);

            AddExportItemCommand = new RelayCommand(AddExportItem);
            RemoveExportItemCommand = new RelayCommand(RemoveExportItem);

            MenuItemSaveCommand = new RelayCommand(SaveItems);
            MenuItemSyncCommand = new RelayCommand(MenuItemSync);
            MenuItemExitCommand = new RelayCommand<Window>(MenuItemExit);
            SyncDataSourceItemsCommand = new RelayCommand(SyncDataSourceItems);
            PreviewDataSourceItemCommand = new RelayCommand(PreviewDataSourceItem);
        }

        /// <summary>
        /// Loaded Command. Called when window is loaded 
        /// </summary>
        public async void Loaded()
        {
            // Set before the connectivity check, so the busy state also covers the failure
            // message, which stays modal until dismissed.
            IsWorking = true;

            // Check connectivity to Agent Service
            if (IsConnectable())
            {
                // The loads run one after another. LoadSaveProviders must finish before an export
                // item's extension is changed, because the SelectedSaveExtension setter copies
                // parameters only from a filled cache.
                await LoadDataSourceItems();
                await LoadExportItems();
                // LoadMachineDataProviders is async void and is not awaited, so its service call
                // may still be running when the next steps and the final IsWorking = false run.
                LoadMachineDataProviders();
                await LoadSaveProviders();
                InitJaspersoftExportsOptions();
            }
            else
            {
                // On this path all loads are skipped, and the collections keep the empty instances
                // created by the constructor and the field initializers.
                MessageBox.Show("Unable to connect to the Datacollection service, please check if the service is started and the configuration is correct.", "No or incorrect service found", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            IsWorking = false;
        }

        /// <summary>
        /// Determines whether this instance is connectable.
        /// </summary>
        /// <returns></returns>
        private bool IsConnectable()
        {
            // The result stays false unless the client reaches the Opened state. Any exception
            // from creating or opening the client also gives false, with no message.
            bool MyConnectionResult = false;
            // test connection

            try
            {
                // The using block disposes the client right after the state check, so the
                // connection is only tested, not kept for later calls.
                using (DataCollectionAgentServiceClient MyDataCollectionAgentServiceClient = new DataCollectionAgentServiceClient())
                {
                    MyDataCollectionAgentServiceClient.Open();
                    if (MyDataCollectionAgentServiceClient.State == System.ServiceModel.CommunicationState.Opened)
                    {
                        MyConnectionResult = true;
                    }
                }
            }
            catch (Exception)
            {
                MyConnectionResult = false;
            }

            return MyConnectionResult;
        }

        /// <summary>
        /// Load all data source items asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadDataSourceItems()
        {
            bool MyResult = true;

            // The old collection is replaced before any service call, so if the calls below fail
            // the view shows an empty list rather than the old items.
            DataSourceConfigurationItems = new ObservableCollection<ZalroNorDataSourceConfigurationItem>();
            List<ZalroNorDataSourceConfigurationItem> MyDataSourceConfigurationItems = new List<ZalroNorDataSourceConfigurationItem>();

            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                ServiceResult<List<DatasourceItem>> MyDataSourceCollections = null;

                try
                {
                    // Both calls share one client and run in sequence. An exception in either one
                    // skips every addition below.
                    MyDataSourceConfigurationItems = await MyDataCollectionAgentService.GetDataSourceConfigurationAsync();
                    MyDataSourceCollections = await MyDataCollectionAgentService.GetDataSourcesAsync();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return MyResult;
                }

                for (int i = 0; i < MyDataSourceConfigurationItems.Count; i++)
                {
                    ZalroNorDataSourceConfigurationItem MyDataSourceConfigurationItem = MyDataSourceConfigurationItems[i];
                    MyDataSourceConfigurationItem.Validate();
                    DataSourceConfigurationItems.Add(MyDataSourceConfigurationItem);
                }

                // add all datasources
                if (MyDataSourceCollections.ErrorCode == 0)
                {
                    // Only error code 0 counts as success. With any other code the data source
                    // list is left as it was and no message is shown.
                    for (int i = 0; i < MyDataSourceCollections.Data.Count; i++)
                    {
                        DataSourceCollections.Add(MyDataSourceCollections.Data[i]);
                    }
                }

                MyResult = true;
            }

            return MyResult;
        }

        /// <summary>
        /// Save all the items.
        /// </summary>
        private async void SaveItems()
        {
            // The export items are saved after the data source items even when the first save
            // fails or is blocked by validation, because its awaited result is discarded.
            await SaveDataSourceItems();
            await SaveDataSourceExportItems();

        }

        /// <summary>
        /// Implementation of MenuItemSyncCommand
        /// </summary>
        private void MenuItemSync()
        {
            // Only shows an information box with a resource text; no sync happens from the menu.
            MessageBox.Show(Resource.MainWindowMenuItemSync, "Please use sync button", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Implementation of MenuItemExitCommand
        /// </summary>
        /// <param name="w"></param>
        private void MenuItemExit(Window w)
        {
            w.Close();
        }

        /// <summary>
        /// Save the data source items asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SaveDataSourceItems()
        {
            // Becomes true only after the service call with the whole list returns without
            // throwing.
            bool MyResult = false;

            bool MyValidationResult = true;
            List<String> MyValidationErrors = new List<String>();
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                // First, validate all items before saving
                foreach (ZalroNorDataSourceConfigurationItem MyDataSourceConfigurationItem in DataSourceConfigurationItems)
                {
                    // Every item is checked before anything is sent, so one invalid item blocks
                    // the save of all of them. The names of the failing items are collected for
                    // one combined message.
                    if (!MyDataSourceConfigurationItem.IsCollectionNameValid)
                    {
                        MyValidationErrors.Add(MyDataSourceConfigurationItem.DataSourceName);
                        MyValidationResult = false;
                    }
                }

                if (MyValidationResult)
                {

                    try
                    {
                        // The whole collection is sent in a single call as a List copy.
                        await MyDataCollectionAgentService.AddOrUpdateDataSourceConfigurationAsync(DataSourceConfigurationItems.ToList<ZalroNorDataSourceConfigurationItem>());
                        MyResult = true;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // With invalid items named Sales and Stock, the message reads "There are
                    // validation errors in items : Sales, Stock." and nothing is sent.
                    MessageBox.Show($"There are validation errors in items : {String.Join(", ",MyValidationErrors)}.\nPlease solve and try to save again.", "Datasource errors", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return MyResult;
        }

        /// <summary>
        /// Syncs the current selected data source asynchronous.
        /// </summary>
        /// <returns></returns>
        private async void SyncDataSourceItems()
        {
            // Does nothing when no data source is selected.
            if (SelectedZalroNorDataSourceConfigurationItem != null)
            {
                ServiceResult<bool> MySyncServiceResult = new ServiceResult<bool>();
                using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
                {
                    // MessageBox.Show is modal, so the upload call below starts only after the
                    // user closes this box.
                    MessageBox.Show("Upload of the selected datasource is initiated, please wait...", "Datasource upload", MessageBoxButton.OK, MessageBoxImage.Information);

                    try
                    {
                        // The second argument is passed as true. If the call throws, the error box is
                        // the only message.
                        MySyncServiceResult = await MyDataCollectionAgentService.ProcessDataSourceItemAsync(SelectedZalroNorDataSourceConfigurationItem, true);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Reached only when the call returned. A non-zero ErrorCode shows the service's
                // own ErrorMessage, and zero shows the completion box.
                if (MySyncServiceResult.ErrorCode != 0)
                    MessageBox.Show(MySyncServiceResult.ErrorMessage, "Error syncing data", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show("Upload of the selected datasource is initiated, completed.", "Datasource upload", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Get the Data Providers known on the machine
        /// </summary>
        private async void LoadMachineDataProviders()
        {
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    // The setter replaces the dictionary as a whole and raises PropertyChanged. On
                    // failure the previous dictionary stays in place.
                    DataProvidersAvailable = await MyDataCollectionAgentService.GetDataProvidersAsync();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Adds the data source item.
        /// </summary>
        private void AddDataSourceItem()
        {
            AddDataSourceItemWindow MyAddDataSourceItemWindow = new AddDataSourceItemWindow();
            // ShowDialog returns bool?, and Value is true only when the dialog result was set to
            // true. Cancelling adds nothing.
            if (MyAddDataSourceItemWindow.ShowDialog().Value)
            {
                // A new ViewModelLocator is created here, but its property resolves the view model
                // through the shared SimpleIoc.Default container. That container hands back the
                // same default instance on every call, so the name and template are read from that
                // shared instance.
                AddDataSourceItemViewModel MyAddDataSourceItemViewModel = new ViewModelLocator().AddDataSourceViewModel;
                var MyZalroNorDataSourceConfigurationItem = new ZalroNorDataSourceConfigurationItem();
                MyZalroNorDataSourceConfigurationItem.DataSourceName = MyAddDataSourceItemViewModel.DataSourceName;
                // Without a template only the name is set; provider, connection string and select
                // statement keep their defaults.
                if (MyAddDataSourceItemViewModel.SelectedTemplateItem != null)
                {
                    MyZalroNorDataSourceConfigurationItem.DataProvider = MyAddDataSourceItemViewModel.SelectedTemplateItem.ProviderName;
                    MyZalroNorDataSourceConfigurationItem.ConnectionString = MyAddDataSourceItemViewModel.SelectedTemplateItem.ConnectionString;
                    MyZalroNorDataSourceConfigurationItem.SelectStatement = MyAddDataSourceItemViewModel.SelectedTemplateItem.SelectStatement;
                }

                DataSourceConfigurationItems.Add(MyZalroNorDataSourceConfigurationItem);
                // The new item exists only in the local collection until the next save sends the
                // list to the service. Selecting it lets the view show it at once.
                SelectedZalroNorDataSourceConfigurationItem = MyZalroNorDataSourceConfigurationItem;
            }
        }

        /// <summary>
        /// Removes the data source item.
        /// </summary>
        public async void RemoveDataSourceItem()
        {
            bool MyRemoveResult = false;
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    // The service deletes by DataSourceId. The local list changes only when the
                    // call returns true.
                    MyRemoveResult = await MyDataCollectionAgentService.RemoveDataSourceConfigurationAsync(SelectedZalroNorDataSourceConfigurationItem.DataSourceId);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            if (MyRemoveResult)
            {
                DataSourceConfigurationItems.Remove(SelectedZalroNorDataSourceConfigurationItem);
            }

            // The selection is cleared whether or not the removal succeeded.
            SelectedZalroNorDataSourceConfigurationItem = null;
        }

        /// <summary>
        /// Previews the data source item.
        /// </summary>
        private async void PreviewDataSourceItem()
        {
            // IsWorking is reset for each of the three outcomes below: after the error box, after
            // the preview window closes, or after the service error message.
            IsWorking = true;
            // A placeholder result, replaced by the service result unless the call throws; in that
            // case the method returns before using it.
            ServiceResult<DataTable> MyPreviewServiceResult = new ServiceResult<DataTable>();
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    MyPreviewServiceResult = await MyDataCollectionAgentService.GetPreviewDataAsync(SelectedZalroNorDataSourceConfigurationItem);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The error box is the only message; no preview is shown.
                    IsWorking = false;
                    return;
                }
            }

            if (MyPreviewServiceResult.ErrorCode == 0)
            {
                PreviewData = MyPreviewServiceResult.Data;
                var MyTableColumns = PreviewData.Columns;
                for (int i = 0; i < MyTableColumns.Count; i++)
                {
                    // For a column where Helper.CheckParanthesis returns false, every '(' and ')'
                    // in its name becomes '-'. For example, "Total(EUR)" becomes "Total-EUR-". The
                    // table is changed in place before it is shown.
                    if (!Helper.CheckParanthesis(MyTableColumns[i].ToString()))
                    {
                        var Column = MyTableColumns[i].ToString().Replace('(', '-').Replace(')', '-');
                        MyTableColumns[i].ColumnName = Column;
                    }
                }

                // ShowDialog blocks until the preview window closes. PreviewData keeps the table
                // for that whole time and is then set back to null, which raises PropertyChanged.
                PreviewDataWindow MyPreviewDataWindow = new PreviewDataWindow();
                MyPreviewDataWindow.ShowDialog();
                PreviewData = null;
            }
            else
            {
                MessageBox.Show(MyPreviewServiceResult.ErrorMessage, "Error retrieving preview data", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsWorking = false;
        }

        /// <summary>
        /// Load all data export items asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadExportItems()
        {
            bool MyResult = false;

            // Clearing the same instance keeps existing bindings valid. On failure the collection
            // stays empty or holds only the items added before the error.
            DatasourceExportItems.Clear();

            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    // Items are added in the order the service returns them.
                    var MyDatasourceExportConfigurationItemList = await MyDataCollectionAgentService.GetDatasourceExportConfigurationItemsAsync();

                    foreach (var MyExportItem in MyDatasourceExportConfigurationItemList)
                    {
                        DatasourceExportItems.Add(MyExportItem);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return MyResult;
        }

        /// <summary>
        /// Save the data source export items asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SaveDataSourceExportItems()
        {
            bool MyResult = false;
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    // The whole collection is sent in one call. The result only tells whether that
                    // call threw.
                    await MyDataCollectionAgentService.AddOrUpdateDataSourceExportConfigurationItemsAsync(DatasourceExportItems.ToList<DatasourceExportItem>());
                    MyResult = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return MyResult;
        }

        /// <summary>
        /// Load all savextensions and parameters asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadSaveProviders()
        {
            bool MyResult = false;
            // The cache and the extension list are rebuilt from scratch on each call.
            m_SaveExtensionParameterCache = new Dictionary<string, List<SaveExtensionParameter>>();

            SaveExtensions.Clear();

            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                try
                {
                    var MySaveExtensionList = await MyDataCollectionAgentService.GetSaveExtensionsAsync();

                    foreach (var MySaveExtension in MySaveExtensionList)
                    {
                        // Each name is listed before its parameters are fetched, so if that fetch
                        // fails SaveExtensions holds one name more than the cache.
                        SaveExtensions.Add(MySaveExtension);
                        // One extra service call per extension: with three extensions this method
                        // makes four calls in total.
                        var MyParametersName = await MyDataCollectionAgentService.GetSaveExtensionParametersAsync(MySaveExtension);

                        List<SaveExtensionParameter> MyNewSaveExtensionParameter = new List<SaveExtensionParameter>();
                        foreach (var MyParameterName in MyParametersName)
                        {
                            SaveExtensionParameter MyNewParameter = new SaveExtensionParameter();
                            // Only the name is set, and Value keeps its default. This is what the
                            // SelectedSaveExtension setter later copies onto items.
                            MyNewParameter.Name = MyParameterName;
                            MyNewSaveExtensionParameter.Add(MyNewParameter);
                        }

                        // Add parameter to cache, only get from Service once
                        m_SaveExtensionParameterCache.Add(MySaveExtension, MyNewSaveExtensionParameter);
                    }
                    // Reached only after every extension was processed. A duplicate extension name
                    // makes Dictionary.Add throw ArgumentException, which lands in the catch
                    // below, stops the loop and leaves the earlier entries in place.
                    MyResult = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return MyResult;
        }

        /// <summary>
        /// Init all the options for the Jaspersoft save provider
        /// </summary>
        private void InitJaspersoftExportsOptions()
        {
            // Cleared first so repeated Loaded runs do not duplicate the three entries. The list
            // is changed in place, so no PropertyChanged is raised for it.
            JaspersoftExportsOptions.Clear();
            JaspersoftExportsOptions.Add("csv");
            JaspersoftExportsOptions.Add("xml");
            JaspersoftExportsOptions.Add("xls");
        }

        /// <summary>
        /// Adds the export item.
        /// </summary>
        private void AddExportItem()
        {
            AddDataSourceExportItemWindow MyAddDataSourceExportItemWindow = new AddDataSourceExportItemWindow();
            // Same dialog pattern as AddDataSourceItem: only a true dialog result adds an item.
            if (MyAddDataSourceExportItemWindow.ShowDialog().Value)
            {
                AddDataSourceExportItemViewModel MyAddDataSourceExportItemViewModel = new ViewModelLocator().AddDataSourceExportViewModel;
                var MyExportItem = new DatasourceExportItem();
                MyExportItem.DataSourceExportName = MyAddDataSourceExportItemViewModel.DataSourceExportName;
                // The selected report's Name and Uri become the item's ReportName and ReportPath.
                MyExportItem.ReportName = MyAddDataSourceExportItemViewModel.SelectedReportItem.Name;
                MyExportItem.ReportPath = MyAddDataSourceExportItemViewModel.SelectedReportItem.Uri;

                DatasourceExportItems.Add(MyExportItem);
                // Selecting the item runs the SelectedDataSourceExportItem setter, which moves the
                // new item's SaveExtension into SelectedSaveExtension.
                SelectedDataSourceExportItem = MyExportItem;
            }
        }

        /// <summary>
        /// Removes the export item.
        /// </summary>
        public async void RemoveExportItem()
        {
            bool MyRemoveResult = false;
            DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient();

            try
            {
                // The service removes the item by DataSourceExportId. The local list changes only
                // when the call returns true.
                MyRemoveResult = await MyDataCollectionAgentService.RemoveDatasourceExportConfigurationItemAsync(SelectedDataSourceExportItem.DataSourceExportId);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (MyRemoveResult)
            {
                DatasourceExportItems.Remove(SelectedDataSourceExportItem);
            }

            // Clearing the selection also sets SelectedSaveExtension to String.Empty through the
            // selection setter.
            SelectedDataSourceExportItem = null;
        }

        /// <summary>
        /// Exports the source item.
        /// </summary>
        private async void DatasourceExportSync()
        {
            using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
            {
                // Modal: the export starts only after the user closes this box.
                MessageBox.Show("Download of the export is initiated, please wait...", "Report download", MessageBoxButton.OK, MessageBoxImage.Information);

                try
                {

                    // The result of CreateReportDataAsync is handed to ProcessReportDataAsync,
                    // which is then polled until it reports true.
                    var MyExportResult = await MyDataCollectionAgentService.CreateReportDataAsync(SelectedDataSourceExportItem);
                    bool MyCreateReportResult = await MyDataCollectionAgentService.ProcessReportDataAsync(MyExportResult);

                    // MyTryTimes starts at 1 and the loop stops at 10, so after the first call
                    // there are at most 9 retries, each after a 5000 ms delay. That makes up to 10
                    // calls and 45 seconds of waiting. Task.Delay is awaited, so the UI thread
                    // stays free meanwhile.
                    int MyTryTimes = 1;
                    while (!MyCreateReportResult && MyTryTimes < 10)
                    {
                        await Task.Delay(5000);
                        // Progress goes only to the console, not to the window.
                        System.Console.WriteLine("Check if export data is available... try ({0})", MyTryTimes);
                        MyCreateReportResult = await MyDataCollectionAgentService.ProcessReportDataAsync(MyExportResult);
                        MyTryTimes++;
                    }

                    if (MyCreateReportResult)
                        MessageBox.Show("Download completed...", "Report download", MessageBoxButton.OK, MessageBoxImage.Information);
                    else
                        MessageBox.Show("Unable to download report data, please check the log file...", "Report download", MessageBoxButton.OK, MessageBoxImage.Error);

                }
                catch (Exception e)
                {
                    // Any exception from creating or processing the report, including one during a
                    // retry, ends the polling and is shown here.
                    MessageBox.Show(string.Format("Unable to download report data. Error {0}", e.Message), "Report download", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
