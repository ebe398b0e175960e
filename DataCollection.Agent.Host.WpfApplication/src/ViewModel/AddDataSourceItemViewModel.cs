/*
 * Holds the state of the dialog that adds a data source: a typed name and a template picked from a
 * list that the constructor reads once. Both properties raise change notifications through
 * MvvmLight's Set.
 */
using System.Collections.ObjectModel;
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Contracts;
using GalaSoft.MvvmLight;

namespace DataCollection.Agent.Host.WpfApplication.ViewModel
{
    /// <summary>
    /// View model of AddDataSourceItemWindow: the new data source's name and an optional template
    /// from templates.json beside the program, which MainViewModel reads after the dialog closes.
    /// </summary>
    public class AddDataSourceItemViewModel : ViewModelBase
    {
        public const string DataSourceNamePropertyName = "DataSourceName";
        private string m_DataSourceName = string.Empty;

        public const string SelectedTemplateItemPropertyName = "SelectedTemplateItem";
        /// <summary>
        /// Null while no template is chosen, which is allowed.
        /// </summary>
        private TemplateItem m_SelectedTemplateItem;

        public AddDataSourceItemViewModel()
        {
            DatasourceTemplates = new ObservableCollection<TemplateItem>();

            // When Load gives null, the template list stays empty and the dialog still opens.
            var templates = new DatasourceTemplates().Load("templates.json");
            if (templates != null)
            {
                foreach (var item in templates.Items)
                {
                    DatasourceTemplates.Add(item);
                }
            }
        }

        public ObservableCollection<TemplateItem> DatasourceTemplates { get; private set; }

        public string DataSourceName
        {
            get
            {
                return m_DataSourceName;
            }

            set
            {
                Set(DataSourceNamePropertyName, ref m_DataSourceName, value);
            }
        }

        public TemplateItem SelectedTemplateItem
        {
            get
            {
                return m_SelectedTemplateItem;
            }

            set
            {
                Set(SelectedTemplateItemPropertyName, ref m_SelectedTemplateItem, value);
            }
        }
    }
}
