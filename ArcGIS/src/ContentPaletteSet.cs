/*
 * A dockable palette that starts with a single "Content" tab and can gain a "Locate" tab on
 * demand. Its clear and update methods do no work of their own. They pass the document feature,
 * web feature and map image lists on to static members of Node, so the palette's container fields
 * are not touched by them.
 */
namespace ArcGIS
{
    using ArcGIS.UserControls;
    using ArcGIS.WebFeature;
    using ArcGIS.WorldMapImage;
    using Gssoft.Gscad.Windows;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public class ContentPaletteSet : PaletteSet
    {
        /// <summary>
        /// Public so callers can reach the content tab's control, which the constructor adds as the
        /// first tab.
        /// </summary>
        public FormContainer control = new FormContainer();
        public LocationFormContainer locationCtrl = new LocationFormContainer();
        private bool m_bLocationAdded = false;

        /// <summary>
        /// The palette GUID is parsed from szGuid, so a malformed string throws FormatException
        /// before any tab is added.
        /// </summary>
        public ContentPaletteSet(string name, string szGuid) : base(name, new Guid(szGuid))
        {
            base.Name = name;
            base.Style = PaletteSetStyles.ShowCloseButton;
            base.MinimumSize = new Size(320, 400);
            base.Add("Content", this.control);
        }

        public void ClearContentPalette()
        {
            Node.ClearContentPalette();
        }

        /// <summary>
        /// Adds the "Locate" tab the first time and shows it; Activate(1) assumes it lands at index
        /// 1, after "Content".
        /// </summary>
        public void ShowLocationControl()
        {
            if (!m_bLocationAdded)
                base.Add("Locate", this.locationCtrl);
            m_bLocationAdded = true;
            base.Activate(1);
        }

        public void UpdateDocumentFeatureLayers(List<DocumentFeature.DocumentFeatureInformation> documentFeatureList)
        {
            Node.AddDocumentFeatureToList(documentFeatureList);
        }

        public void UpdateWebFeatureLayers(List<WebFeatureLayerInfo> webInfoList)
        {
            Node.AddWebFeatureToList(webInfoList);
        }

        public void UpdateWorldImageLayer(List<JsonMapImageDetail> mapDetailList)
        {
            Node.AddMapToList(mapDetailList);
        }
    }
}
