/*
 * Binding converter that returns true when an integer count is at least the integer given as
 * parameter. For example, count 3 with "1" gives true, and count 0 gives false. Converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ArcGIS.Forms
{
    public class CountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value - int.Parse(parameter.ToString()) >= 0;
        }
        #region IValueConverter 成员

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
