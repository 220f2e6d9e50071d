using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ArcGIS.UserControls
{
    /// <summary>
    /// Collapses an item whose name the subclass lists in HiddenItems; every other item stays
    /// visible.
    /// </summary>
    public abstract class BaseItemVisibilityConverter : IValueConverter
    {
        public abstract List<string> HiddenItems();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HiddenItems().Contains(value?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
