using System;
using System.Globalization;
using System.Windows.Data;

namespace ArcGIS.UserControls
{
    /// <summary>
    /// Hands a command its bound values as one object[], in the order the MultiBinding lists them,
    /// e.g. a node and its new check state.
    /// </summary>
    public class ObjectArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A copy, so that the parameter keeps its values when the binding passes new ones.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
