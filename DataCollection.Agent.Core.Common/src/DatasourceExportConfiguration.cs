/*
 * Manages the report export items keyed by DataSourceExportId, letting callers add an item, update
 * one in place, or remove one in the list inherited from ConfigurationBase; Load and Save there
 * persist the changes.
 */
using DataCollection.Agent.Core.Contracts;
using System;
using System.Linq;

namespace DataCollection.Agent.Core.Common
{
    public class DatasourceExportConfiguration : ConfigurationBase<DatasourceExportItem>
    {

        #region "Constructors"

        public DatasourceExportConfiguration()
        {
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Remove the DataSourcExportItem with the containing DataSourceExportConfigurationId
        /// Returns True if the item is removed, False if the item was not in the list
        /// </summary>
        /// <param name="dataSourceExportConfigurationId"></param>
        /// <returns></returns>
        public bool Remove(Guid dataSourceExportConfigurationId)
        {
            var result = false;

            // SingleOrDefault throws if two items carry the same id; AddOrUpdate adds only when no
            // match is found, which keeps each id unique.
            var item = Items.Where(i => i.DataSourceExportId == dataSourceExportConfigurationId).SingleOrDefault();

            if (item != null)
            {
                Items.Remove(item);
                result = true;
            }

            return result;
        }

        public void AddOrUpdate(DatasourceExportItem dataSourceExportItem)
        {
            // When a match exists, its fields are overwritten one by one instead of replacing the
            // object, so the item keeps its list position and its DataSourceExportId.
            var item = Items.Where(i => i.DataSourceExportId == dataSourceExportItem.DataSourceExportId).SingleOrDefault();

            if (item == null)
            {
                Items.Add(dataSourceExportItem);
            }
            else
            {
                item.DataSourceExportName = dataSourceExportItem.DataSourceExportName;

                item.ReportName = dataSourceExportItem.ReportName;
                item.ReportPath = dataSourceExportItem.ReportPath;

                item.JaspersoftExportOption = dataSourceExportItem.JaspersoftExportOption;
                item.JaspersoftExportLocation = dataSourceExportItem.JaspersoftExportLocation;
                item.PostProcessData = dataSourceExportItem.PostProcessData;

                item.SaveExtension = dataSourceExportItem.SaveExtension;
                item.SaveExtensionParameters = dataSourceExportItem.SaveExtensionParameters;

                item.IsBackgroundDownloadable = dataSourceExportItem.IsBackgroundDownloadable;

                item.DownloadBlobname = dataSourceExportItem.DownloadBlobname;

                // The download bookkeeping, that is the finish time, the next scheduled download
                // and the last result, is taken from the incoming item as well, so the stored item
                // ends up with whatever values the caller passed for them.
                item.DownloadFinishedOn = dataSourceExportItem.DownloadFinishedOn;

                item.UpdateFrequency = dataSourceExportItem.UpdateFrequency;
                item.DownloadStartOn = dataSourceExportItem.DownloadStartOn;
                item.NextDownloadOn = dataSourceExportItem.NextDownloadOn;

                item.LastResult = dataSourceExportItem.LastResult;
            }
        }

        #endregion
    }
}
