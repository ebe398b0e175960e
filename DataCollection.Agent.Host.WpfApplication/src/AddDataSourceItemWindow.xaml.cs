using System.Windows;

namespace DataCollection.Agent.Host.WpfApplication
{
    /// <summary>
    /// Asks for a new data source's name and template; OK closes it with DialogResult true.
    /// </summary>
    public partial class AddDataSourceItemWindow : Window
    {
        public AddDataSourceItemWindow()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
