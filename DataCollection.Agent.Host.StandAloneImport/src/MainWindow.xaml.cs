/*
 * Main window that loads its XAML layout and, once it starts closing, runs the view model
 * locator's cleanup.
 */
using DataCollection.Agent.Host.StandAloneImport.ViewModel;
using System.Windows;

namespace DataCollection.Agent.Host.StandAloneImport
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Closing += (s, e) => ViewModelLocator.Cleanup();
        }
    }
}
