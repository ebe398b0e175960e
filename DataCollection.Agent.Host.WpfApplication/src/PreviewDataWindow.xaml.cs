using System.Windows;

namespace DataCollection.Agent.Host.WpfApplication
{
    /// <summary>
    /// Shows MainViewModel.PreviewData; MainViewModel opens it as a dialog.
    /// </summary>
    public partial class PreviewDataWindow : Window
    {
        public PreviewDataWindow()
        {
            InitializeComponent();
        }
    }
}
