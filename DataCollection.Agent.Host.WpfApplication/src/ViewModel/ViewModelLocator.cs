using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

namespace DataCollection.Agent.Host.WpfApplication.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Bindings and the Main view model resolve through SimpleIoc. Every locator instance
            // shares the same default container.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // The same types are registered again each time a locator is constructed, including
            // the new ViewModelLocator() calls in MainViewModel.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<AddDataSourceItemViewModel>();
            SimpleIoc.Default.Register<AddDataSourceExportItemViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // SimpleIoc returns one shared instance per type, so the dialogs and MainViewModel
                // see the same view model objects.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Gets the AddDataSourceViewModel property.
        /// </summary>
        public AddDataSourceItemViewModel AddDataSourceViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddDataSourceItemViewModel>();
            }
        }

        /// <summary>
        /// Gets the AddDataSourceExportViewModel property.
        /// </summary>
        public AddDataSourceExportItemViewModel AddDataSourceExportViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddDataSourceExportItemViewModel>();
            }
        }

        /// <summary>
        /// Cleans up.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
