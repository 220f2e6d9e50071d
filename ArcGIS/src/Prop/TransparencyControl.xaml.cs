using ArcGIS.Common;
using ArcGIS.WorldMapImage;
using CADFramework;
using System;
using System.Linq;
using System.Windows;

namespace ArcGIS.Prop
{
    /// <summary>
    /// Sets one map layer's transparency with a slider; the value is applied when the window closes,
    /// so the layer is downloaded again once, not at every step of the slider.
    /// </summary>
    public partial class TransparencyControl : Window
    {
        private JsonMapImageDetail m_mapDetail;

        public TransparencyControl(JsonMapImageDetail mapDetail)
        {
            InitializeComponent();
            m_mapDetail = mapDetail;
            sld_transparency.Value = mapDetail.Transparency;
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        /// <summary>
        /// Sets the layer's transparency (0 to 100 percent) and its tile maps', then redraws the
        /// layer where it is visible: in every viewport, or only in the current one.
        /// </summary>
        public static void AdjustTransparency(JsonMapImageDetail mapDetail, int iPercent, bool bCurrentViewportOnly)
        {
            mapDetail.Transparency = iPercent;
            int iCurrentVpNum = Cad.Editor.CurrentViewportNumber();
            foreach (var tileMap in mapDetail.TileMapDic.Values.ToList())
            {
                tileMap.MapTransparency = iPercent;
                if (mapDetail.Visible && (!bCurrentViewportOnly || tileMap.ViewportNumber == iCurrentVpNum))
                {
                    tileMap.DrawTransientImageAsync(true);
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // An unchanged value leaves the layer as it is, so nothing is downloaded again.
            if (Convert.ToInt32(sld_transparency.Value) != m_mapDetail.Transparency)
            {
                AdjustTransparency(m_mapDetail, Convert.ToInt32(sld_transparency.Value), false);
            }
        }
    }
}
