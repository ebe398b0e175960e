using System.Windows;
using DataCollection.Agent.Host.WpfApplication.ViewModel;

namespace DataCollection.Agent.Host.WpfApplication
{
    /// <summary>
    /// Asks for a new export's name and report, listing the service's reports each time it opens;
    /// OK closes it with DialogResult true.
    /// </summary>
    public partial class AddDataSourceExportItemWindow : Window
    {
        public AddDataSourceExportItemWindow()
        {
            InitializeComponent();

            ((AddDataSourceExportItemViewModel)DataContext).LoadReports();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
