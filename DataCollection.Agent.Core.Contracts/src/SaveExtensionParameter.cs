/*
 * Holds one name/value pair for saving report content as a bindable object: each setter stores the
 * value and then raises PropertyChanged with the property's name. Instances sit in
 * DatasourceExportItem's SaveExtensionParameters collection, so edits to a single pair reach
 * listeners only through this event, not through the collection's own notifications.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DataCollection.Agent.Core.Contracts
{
    public class SaveExtensionParameter : INotifyPropertyChanged
    {
        private string m_Name;
        private string m_Value;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        [DataMember]
        public string Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
                NotifyPropertyChanged("Value");
            }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
