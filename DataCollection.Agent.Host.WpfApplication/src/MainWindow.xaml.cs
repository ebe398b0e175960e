using System.Windows;
using DataCollection.Agent.Host.WpfApplication.ViewModel;

namespace DataCollection.Agent.Host.WpfApplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml; the view model loads everything from the service once
    /// the window is loaded.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Loaded += (s, e) => ((MainViewModel)DataContext).LoadedCommand.Execute(null);
            Closing += (s, e) => ViewModelLocator.Cleanup();
        }
    }
}
