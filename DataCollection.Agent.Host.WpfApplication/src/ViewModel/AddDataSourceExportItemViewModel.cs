/*
 * Holds the state of the dialog that adds an export: a name the user types and a report picked
 * from a list the service returns. Both properties raise change notifications through MvvmLight's
 * Set, so bindings follow them. LoadReports empties the list and refills it from GetReportsAsync,
 * showing a message box instead of throwing when the call fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService;
using GalaSoft.MvvmLight;

namespace DataCollection.Agent.Host.WpfApplication.ViewModel
{
    /// <summary>
    /// View model of AddDataSourceExportItemWindow: the new export's name and the report chosen from
    /// the service's reports, which MainViewModel reads after the dialog closes.
    /// </summary>
    public class AddDataSourceExportItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed to Set so the change notification carries the bound property's name; it must
        /// match the property below.
        /// </summary>
        public const string DataSourceExportNamePropertyName = "DataSourceExportName";
        private string m_DataSourceExportName = string.Empty;

        public const string SelectedReportItemPropertyName = "SelectedReportItem";
        /// <summary>
        /// Null until the user picks a report, and it stays null if no report is picked.
        /// </summary>
        private ReportItem m_SelectedReportItem;

        /// <summary>
        /// The same collection instance is kept for the object's life. LoadReports clears and
        /// refills it instead of replacing it, so the bound list follows without a property
        /// notification.
        /// </summary>
        public ObservableCollection<ReportItem> Reports { get; private set; } = new ObservableCollection<ReportItem>();

        public string DataSourceExportName
        {
            get
            {
                return m_DataSourceExportName;
            }

            set
            {
                Set(DataSourceExportNamePropertyName, ref m_DataSourceExportName, value);
            }
        }

        public ReportItem SelectedReportItem
        {
            get
            {
                return m_SelectedReportItem;
            }

            set
            {
                Set(SelectedReportItemPropertyName, ref m_SelectedReportItem, value);
            }
        }

        /// <summary>
        /// Fills Reports from the service; the dialog calls it each time it opens.
        /// </summary>
        public async void LoadReports()
        {
            // Cleared before the call, so a failed load leaves an empty list rather than the
            // reports of an earlier load.
            Reports.Clear();
            try
            {
                // The caller cannot await an async void method, so the list fills in later. Every
                // failure is caught below and shown, and none reaches the caller.
                using (DataCollectionAgentServiceClient MyDataCollectionAgentService = new DataCollectionAgentServiceClient())
                {
                    ServiceResult<List<ReportItem>> MyReports = await MyDataCollectionAgentService.GetReportsAsync();
                    // A non-zero ErrorCode is a failure reported by the service; its message is
                    // shown and no report is added.
                    if (MyReports.ErrorCode != 0)
                    {
                        MessageBox.Show(MyReports.ErrorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    foreach (ReportItem MyReport in MyReports.Data)
                    {
                        Reports.Add(MyReport);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
