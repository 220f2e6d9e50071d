/*
 * Handles the location search panel. It queries the ArcGIS World geocoding service for the typed
 * address, lists the candidates, and on a double-click draws a transient marker at the chosen
 * candidate and zooms to it. Results are requested in the current drawing's coordinate system, and
 * candidate coordinates are used directly as drawing points. Every action works through the entry
 * in ArcGISCommand.ArcGISInfoDic keyed by the current document's full path.
 */
using ArcGIS.Common;
using static ArcGIS.Common.NetHelper;
using ArcGIS.TransientHelper;
using ArcGIS.WorldMapImage;
using CADFramework;
using CADFramework.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Label = System.Windows.Controls.Label;

namespace ArcGIS.UserControls
{
    /// <summary>
    /// LocationServiceControl.xaml 的交互逻辑
    /// </summary>
    public partial class LocationServiceControl : UserControl
    {
        private readonly string m_LocationRequestUrl = @"https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates?";
        public LocationServiceControl()
        {
            InitializeComponent();
        }

        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            this.txt_searchContent.Text = "";
        }

        private void Btn_search_Click(object sender, RoutedEventArgs e)
        {
            // Without an entry for this drawing the click does nothing, and the result list is
            // left as it was.
            if (!ArcGISCommand.ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
            {
                return;
            }

            if (string.IsNullOrEmpty(this.txt_searchContent.Text))
            {
                this.lst_results.ItemsSource = null;
                this.lbl_resultFound.Content = "0";
                return;
            }

            // A drawing without a coordinate system gets results in WKID 3857; otherwise its own
            // WKID is used. For WKID 4326 the parameter becomes {"latestWkid":4326} before it is
            // URL-encoded.
            string requestOutSR = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null ? "3857"
                : ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.WKID.ToString();
            requestOutSR = $"{{\"latestWkid\":{requestOutSR}}}";
            requestOutSR = HttpUtility.UrlEncode(requestOutSR);
            // The typed text is URL-encoded as SingleLine. At most 50 candidates are requested,
            // each returned as JSON with only the fields listed in outFields.
            string strRequestUrl = $"{m_LocationRequestUrl}SingleLine={HttpUtility.UrlEncode(this.txt_searchContent.Text)}&maxLocations=50&outFields=Addr_type%2CMatch_addr%2CStAddr%2CCity&outSR={requestOutSR}&f=json";

            HttpRequestParameters parameters = new HttpRequestParameters(null, HttpRequestMethod.GET);
            try
            {
                // Text that does not form a valid URI ends the search quietly and leaves the
                // previous results on screen.
                parameters.Uri = new Uri(strRequestUrl);
            }
            catch (Exception)
            {
                return;
            }
            WebRequestInvoke(parameters, out HttpResponseResult result);
            // Any status other than 200 OK clears the list and shows a count of 0.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                this.lst_results.ItemsSource = null;
                this.lbl_resultFound.Content = "0";
                return;
            }

            // The body is mapped onto LocationServices, whose ResultsList feeds both the list and
            // the count label.
            LocationServices locationServices = Newtonsoft.Json.JsonConvert.DeserializeObject<LocationServices>(result.Body);
            this.lst_results.ItemsSource = locationServices.ResultsList;
            this.lbl_resultFound.Content = locationServices.ResultsList.Count;
        }

        /// <summary>
        /// The current drawing's marker list, or null while the drawing has no entry or no list.
        /// </summary>
        private List<TransientLocationMarker> CurrentMarkersList =>
            ArcGISCommand.ArcGISInfoDic.TryGetValue(CadDocument.FullPath, out ArcGISInformation info) ? info.LocationMarkersList : null;

        private void Btn_clearMarker_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentMarkersList == null)
            {
                return;
            }
            // Each marker is erased from the display before the list is emptied, and null entries
            // are skipped.
            ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].LocationMarkersList.ForEach(marker =>
            {
                marker?.EraseLocationMarker();
            });
            ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].LocationMarkersList.Clear();
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.lst_results.SelectedItem == null)
            {
                return;
            }
            if (!(this.lst_results.SelectedItem is LocationInfo locationInfo))
            {
                return;
            }
            // A marker that cannot be recorded is not drawn either, as Clear Markers could never
            // erase it.
            if (CurrentMarkersList == null)
            {
                return;
            }
            //add transient
            TransientLocationMarker transientLocationMarker = new TransientLocationMarker(locationInfo.Address, locationInfo.Location.X, locationInfo.Location.Y);
            transientLocationMarker.MarkerGUID = Guid.NewGuid().ToString().ToUpper();
            ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].LocationMarkersList.Add(transientLocationMarker);
            transientLocationMarker.DrawLocationMarker();
            //自动缩放
            CadHelper.ZoomToView(new BoundingBox(locationInfo.Location.X - 300, locationInfo.Location.Y - 300,
                locationInfo.Location.X + 300, locationInfo.Location.Y + 300));
        }
    }
}
