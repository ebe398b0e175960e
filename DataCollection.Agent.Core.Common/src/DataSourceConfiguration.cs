/*
 * Manages the data source configuration items keyed by DataSourceId, adding one, replacing the
 * fields of one, or removing one in the list inherited from ConfigurationBase, whose Load and Save
 * persist the result.
 */
using DataCollection.Agent.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataCollection.Agent.Core.Common
{
    public class DataSourceConfiguration : ConfigurationBase<ZalroNorDataSourceConfigurationItem>
    {
        #region "Constructors"

        public DataSourceConfiguration()
        {
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Remove the DataSourceConfigurationItem with the containing DataSourceConfigurationId
        /// Returns True if the item is removed, False if the item was not in the list
        /// </summary>
        /// <param name="dataSourceConfigurationId"></param>
        /// <returns></returns>
        public bool Remove(Guid dataSourceConfigurationId)
        {
            var result = false;

            // SingleOrDefault throws when two items share the id, so the list must hold each
            // DataSourceId at most once; AddOrUpdate keeps this by adding only when no match
            // exists.
            var item = Items.Where(i => i.DataSourceId == dataSourceConfigurationId).SingleOrDefault();

            if (item != null)
            {
                Items.Remove(item);
                result = true;
            }

            return result;
        }

        public void AddOrUpdate(ZalroNorDataSourceConfigurationItem dataSourceConfigurationItem)
        {
            // An existing match is updated in place, field by field, so it keeps its position in
            // the list and its DataSourceId; fields not copied below stay as they were.
            var item = Items.Where(i => i.DataSourceId == dataSourceConfigurationItem.DataSourceId).SingleOrDefault();

            if (item == null)
            {
                Items.Add(dataSourceConfigurationItem);
            }
            else
            {
                item.DataSourceName = dataSourceConfigurationItem.DataSourceName;

                item.TargetZalroNorCollection = dataSourceConfigurationItem.TargetZalroNorCollection;

                item.DataProvider = dataSourceConfigurationItem.DataProvider;
                item.ConnectionString = dataSourceConfigurationItem.ConnectionString;
                item.SelectStatement = dataSourceConfigurationItem.SelectStatement;

                item.IndexedFields = dataSourceConfigurationItem.IndexedFields;

                // The CRC of the last processed file is overwritten too, so a caller changing
                // other settings must pass the current value along or it is replaced.
                item.LastProcessedFileCRCCode = dataSourceConfigurationItem.LastProcessedFileCRCCode;

                item.DropBeforeLoad = dataSourceConfigurationItem.DropBeforeLoad;

                item.IsBackgroundUpdateable = dataSourceConfigurationItem.IsBackgroundUpdateable;
                item.UpdateFrequency = dataSourceConfigurationItem.UpdateFrequency;
                item.UpdateStartOn = dataSourceConfigurationItem.UpdateStartOn;
                item.NextUpdateOn = dataSourceConfigurationItem.NextUpdateOn;
            }
        }

        #endregion
    }
}
