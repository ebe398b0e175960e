/*
 * Reports whether two bound values are equal and, when the target sets true, writes the second
 * value back to the first source, using the values cached by the most recent Convert call.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DataCollection.Agent.Host.WpfApplication.Helpers
{
    public class MultiBindingConverter : IMultiValueConverter
    {
        private object m_SelectedValue;
        private object m_Value;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            m_SelectedValue = values[0];
            m_Value = values[1];

            return Equals(m_SelectedValue, m_Value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // False leaves both sources unchanged.
            return (bool)value ? new[] { m_Value, Binding.DoNothing } : new[] { Binding.DoNothing, Binding.DoNothing };
        }
    }
}
