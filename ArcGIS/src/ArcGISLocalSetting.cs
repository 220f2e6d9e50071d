/*
 * Holds per-user settings that are serialized to XML under a Config root. It stores the saved
 * position and size of four windows and the result of a successful authorization. All four window
 * entries share one nested type of four doubles.
 */
namespace ArcGIS
{
    using ArcGIS.Common;
    using CADFramework;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    [XmlRoot("Config")]
    public class ArcGISLocalSetting : LocalSetting
    {
        /// <summary>
        /// The body is empty, so no defaults are filled in; a window entry missing from the XML
        /// stays null and readers must allow for that.
        /// </summary>
        public override void SetDefault()
        {
        }

        [XmlElement("WinInfo_AttributesTable")]
        public WindowInformation WinInfo_AttributesTable { get; set; }

        [XmlElement("WinInfo_AttributesEditor")]
        public WindowInformation WinInfo_AttributesEditor { get; set; }

        [XmlElement("WinInfo_IdentifyMapLayer")]
        public WindowInformation WinInfo_IdentifyMapLayer { get; set; }

        [XmlElement("WinInfo_WebFeatureSelector")]
        public WindowInformation WinInfo_WebFeatureSelector { get; set; }

        [XmlElement("AuthorizeInfo")]
        public NetHelper.AuthorizeSuccessed AuthorizeInfo { get; set; }

        /// <summary>
        /// Screen position and size of one window, each value stored as its own XML element.
        /// </summary>
        public class WindowInformation
        {
            [XmlElement("Left")]
            public double Left { get; set; }

            [XmlElement("Top")]
            public double Top { get; set; }

            [XmlElement("Width")]
            public double Width { get; set; }

            [XmlElement("Height")]
            public double Height { get; set; }
        }
    }
}
