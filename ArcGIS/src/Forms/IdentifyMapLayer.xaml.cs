/*
 * Shows one map layer's identify results in a window. The constructor builds a two-level tree: one
 * expanded node per service layer, and under it a numbered child for each result that carries the
 * result in its Tag. Choosing a node fills the attribute grid from that Tag. The window's position
 * and size are read from the shared local settings when it loads, and written back and saved to
 * XML when it closes.
 */
using CADFramework;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ArcGIS.Forms
{
    /// <summary>
    /// The identify results of one map layer: a tree of the service's layers with their results,
    /// numbered, and the attributes of the chosen result.
    /// </summary>
    public partial class IdentifyMapLayer : Window
    {
        /// <summary>
        /// Each result is an ExpandoObject of its attributes, grouped by the service layer's name.
        /// </summary>
        public IdentifyMapLayer(string szMapLayerName, Dictionary<string, List<object>> resultsDic)
        {
            InitializeComponent();
            // The translation table replaces Resources, so XAML captions that refer to its keys
            // come out in the chosen language, while the grid headers set in code go through L.
            this.Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
            this.Title = szMapLayerName;
            dataGrdHeader_Field.Header = RxEntryPoint<ArcGISLocalSetting>.L("IDC_AttributeEditor_DataGridHeader_Field");
            dataGrdHeader_Value.Header = RxEntryPoint<ArcGISLocalSetting>.L("IDC_AttributeEditor_DataGridHeader_Value");
            foreach (var layerName in resultsDic.Keys)
            {
                TreeViewItem layerItem = new TreeViewItem { Header = layerName, IsExpanded = true };
                for (int i = 0; i < resultsDic[layerName].Count; i++)
                {
                    // Numbering starts at 1, so a layer's third result is shown as "3". The Tag
                    // holds the result object itself, so the selection handler reads its
                    // attributes without any lookup.
                    layerItem.Items.Add(new TreeViewItem { Header = (i + 1).ToString(), Tag = resultsDic[layerName][i] });
                }
                tView_results.Items.Add(layerItem);
            }
        }

        /// <summary>
        /// The cast works because an ExpandoObject is an IDictionary&lt;string, object&gt;, so the
        /// grid lists its attribute name and value pairs.
        /// </summary>
        private void TView_results_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A layer node has no Tag, so choosing it clears the grid.
            dataGrd_attributes.ItemsSource = (tView_results.SelectedItem as TreeViewItem)?.Tag as IDictionary<string, object>;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Until the window has been closed once there is no saved information, and the window
            // keeps the place and size its XAML gives it.
            if (RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer != null)
            {
                this.Left = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Left;
                this.Top = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Top;
                this.Width = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Width;
                this.Height = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Height;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A fresh WindowInformation is made on every close, so the first close also has an
            // object to write into.
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer = new ArcGISLocalSetting.WindowInformation();
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Left = this.Left;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Top = this.Top;
            // ActualWidth and ActualHeight give the rendered size, which Window_Loaded later
            // restores as Width and Height.
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Width = this.ActualWidth;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_IdentifyMapLayer.Height = this.ActualHeight;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.SaveToXml();
        }
    }
}
