/*
 * Lets the user pick a base map from a fixed set of online map services, each shown with an
 * embedded preview image. The constructor fills a name-keyed table with preview resource, service
 * address and item page, then LoadMapImageSample builds one MapImageSample per entry and binds
 * them to the list box. Add copies the selected sample's two addresses into MapUri and AboutMapUrl
 * and closes with a true dialog result, but only when the current drawing has an entry in
 * ArcGISCommand.ArcGISInfoDic. Callers read the two properties after ShowDialog returns true.
 */
using ArcGIS.Common;
using ArcGIS.WorldMapImage;
using CADFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace ArcGIS.Forms
{
    /// <summary>
    /// MapImageSelector.xaml 的交互逻辑
    /// </summary>
    public partial class MapImageSelector : Window
    {
        /// <summary>
        /// Key is the display name. The list is read by position: [0] embedded preview resource,
        /// [1] service URL, [2] item page URL.
        /// </summary>
        private Dictionary<string, List<string>> m_mapDic;
        /// <summary>
        /// Set only by Btn_add_Click on success, so it stays null when the window is cancelled or
        /// closed without a selection.
        /// </summary>
        public string MapUri { get; set; }

        /// <summary>
        /// Set together with MapUri, from the same selected sample.
        /// </summary>
        public string AboutMapUrl { get; set; }

        public MapImageSelector()
        {
            InitializeComponent();
            m_mapDic = new Dictionary<string, List<string>>();
            // Dictionary.Add throws on a repeated key, so every display name must be unique.
            m_mapDic.Add("World Light Gray Base", new List<string> { "ArcGIS.WorldMapImage.MapImageView.WorldLightGrayBase.png",
                "https://services.arcgisonline.com/ArcGIS/rest/services/Canvas/World_Light_Gray_Base/MapServer",
                "https://www.arcgis.com/home/item.html?id=ed712cb1db3e4bae9e85329040fb9a49" });
            m_mapDic.Add("World Imagery", new List<string> { "ArcGIS.WorldMapImage.MapImageView.WorldImagery.png",
                "https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer",
                "https://www.arcgis.com/home/item.html?id=10df2279f9684e4a9f6a7f08febac2a9"});
            m_mapDic.Add("World Street Map", new List<string> {"ArcGIS.WorldMapImage.MapImageView.WorldStreetMap.png",
                "https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer",
                "https://www.arcgis.com/home/item.html?id=3b93337983e9436f8db950e38a8629af"});
            m_mapDic.Add("World Topographic Map", new List<string> {"ArcGIS.WorldMapImage.MapImageView.WorldTopographicMap.png",
                "https://services.arcgisonline.com/ArcGIS/rest/services/World_Topo_Map/MapServer",
                "https://www.arcgis.com/home/item.html?id=30e5fe3149c34df1ba922e6f5bbf808f" });
            m_mapDic.Add("World Dark Gray Base", new List<string> { "ArcGIS.WorldMapImage.MapImageView.WorldDarkGrayBase.png",
                "https://services.arcgisonline.com/arcgis/rest/services/Canvas/World_Dark_Gray_Base/MapServer",
                "https://www.arcgis.com/home/item.html?id=a284a9b99b3446a3910d4144a50990f6" });
            m_mapDic.Add("World Dark Gray Reference", new List<string> { "ArcGIS.WorldMapImage.MapImageView.WorldDarkGrayReference.png",
                "https://services.arcgisonline.com/arcgis/rest/services/Canvas/World_Dark_Gray_Reference/MapServer",
                "https://www.arcgis.com/home/item.html?id=233a6a2fe58e444296b30512e1bcbb42" });
            m_mapDic.Add("World Ocean Base", new List<string> { "ArcGIS.WorldMapImage.MapImageView.WorldOceanBase.png",
                "https://services.arcgisonline.com/ArcGIS/rest/services/Ocean/World_Ocean_Base/MapServer",
                "https://www.arcgis.com/home/item.html?id=1e126e7520f9466c9ca28b8f28b5e500" });

            // Must follow the Add calls above, because the list box is built only from the entries
            // in m_mapDic.
            LoadMapImageSample();
            // Replaces the window's resource dictionary with the translation table from the shared
            // language settings, so localized resource lookups resolve against it.
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        private void LoadMapImageSample()
        {
            ObservableCollection<MapImageSample> mapImageCollection = new ObservableCollection<MapImageSample>();
            foreach (string mapName in m_mapDic.Keys)
            {
                // The preview is read from the embedded resource named at position 0. The image
                // source holds its own copy, so the stream and bitmap are released after it.
                using (System.IO.Stream stream = CommonHelper.OpenResourceStream(m_mapDic[mapName][0]))
                using (Bitmap mapImg = new Bitmap(stream))
                {
                    // Each sample carries its own copy of both addresses, so the Add handler reads
                    // them from the selected item without looking back into m_mapDic.
                    MapImageSample sample = new MapImageSample()
                    {
                        Name = mapName,
                        ImgSrc = CommonHelper.BitmapToImageSource(mapImg),
                        MapUri = m_mapDic[mapName][1],
                        AboutMapUrl = m_mapDic[mapName][2]
                    };
                    mapImageCollection.Add(sample);
                }
            }
            // The filled collection is bound once; no sample is added or removed after this point.
            lstBox_map.ItemsSource = mapImageCollection;
        }

        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the window stays open.
            if (lstBox_map.SelectedItem == null)
                return;
            // With no entry for the current drawing, the window closes without setting
            // DialogResult, so ShowDialog returns false and MapUri stays unset.
            if (!ArcGISCommand.ArcGISInfoDic.Keys.Contains(CADFramework.CadDocument.FullPath))
            {
                this.Close();
                return;
            }
            // The cast assumes every list box item is a MapImageSample, which holds because
            // LoadMapImageSample binds only MapImageSample objects; the null check above rules out
            // an empty selection.
            MapUri = (lstBox_map.SelectedItem as MapImageSample).MapUri;
            AboutMapUrl = (lstBox_map.SelectedItem as MapImageSample).AboutMapUrl;
            // A true result tells the ShowDialog caller that MapUri and AboutMapUrl now hold the
            // chosen map's service and page addresses.
            DialogResult = true;
            Close();
        }
    }
}
