/*
 * Loads the embedded projected and geographic coordinate-system catalogs into lists sorted by
 * AreaDetail. It also turns one entry's Information text into a small JSON string, which can be
 * URL-encoded. XmlCoordinateSystem is one catalog entry, and the three collection classes are the
 * root wrappers the resource XML is read into. Every entry setter raises PropertyChanged, so bound
 * views refresh when an entry is edited.
 */
using ArcGIS.Common;
using CADFramework.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Xml.Serialization;

namespace ArcGIS.CoordinateSystem
{
    public class CoordinateHelper
    {
        /// <summary>
        /// All four out lists are created before anything is read, so callers get non-null lists
        /// even when loading fails.
        /// </summary>
        public static void InitCoordinateResources(out List<XmlCoordinateSystem> ProjCrdnList,
               out List<XmlCoordinateSystem> GeoCrdnList,
               out List<XmlCoordinateSystem> VerticalCrdnList,
               out List<XmlCoordinateSystem> AllCrdnList)
        {
            ProjCrdnList = new List<XmlCoordinateSystem>();
            GeoCrdnList = new List<XmlCoordinateSystem>();
            VerticalCrdnList = new List<XmlCoordinateSystem>();
            AllCrdnList = new List<XmlCoordinateSystem>();
            // The empty catch swallows any exception. If parsing fails, all lists stay empty; if
            // only the combining step fails, ProjCrdnList and GeoCrdnList are already filled.
            try
            {
                var projCrdnXml = CommonHelper.OpenResourceStream("ArcGIS.CoordinateSystem.CoordinateXml.ProjectedCoordinateSystems.xml");
                var geoCrdnXml = CommonHelper.OpenResourceStream("ArcGIS.CoordinateSystem.CoordinateXml.GeographicCoordinateSystems.xml");

                XmlProjectedCoordinateSystem projXmlList = projCrdnXml.Xml2Object<XmlProjectedCoordinateSystem>();
                XmlGeographicCoordinateSystem geoXmlList = geoCrdnXml.Xml2Object<XmlGeographicCoordinateSystem>();

                // The default string comparer puts a null AreaDetail first. OrderBy is stable, so
                // entries with equal AreaDetail keep their XML order.
                ProjCrdnList = projXmlList.ProjectedCoordinateSystemList.
                    OrderBy(crdn => crdn.AreaDetail).ToList();

                GeoCrdnList = geoXmlList.GeographicCoordinateSystemList
                    .OrderBy(crdn => crdn.AreaDetail).ToList();

                // The combined list is built from the unsorted source lists and then sorted.
                // Because the sort is stable, a projected and a geographic entry with the same
                // AreaDetail come out projected first.
                AllCrdnList.AddRange(projXmlList.ProjectedCoordinateSystemList);
                AllCrdnList.AddRange(geoXmlList.GeographicCoordinateSystemList);
                AllCrdnList = AllCrdnList.OrderBy(crdn => crdn.AreaDetail).ToList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取转换为json的字符串
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="IsEncode">是否被编码</param>
        /// <returns></returns>
        public static string GetJsonCoordinate(XmlCoordinateSystem coord, bool IsEncode = false)
        {
            // Returns null rather than an empty JSON object when there is no entry or it has no
            // Information text.
            if (coord == null || string.IsNullOrEmpty(coord.Information))
            {
                return null;
            }

            //json中要使用\对引号进行转义
            var innerInfo = "\\\"";
            // The template yields {"wkt" : "\r…"}, where \r is a literal backslash followed by r.
            // The Replace then strips every such pair, including any inside Information. For
            // example, GEOGCS["WGS 84"] becomes {"wkt" : "GEOGCS[\"WGS 84\"]"}.
            var jsonStr = $"{{\"{"wkt"}\" : \"\\r{coord.Information.Replace("\"", innerInfo)}\"}}"
                               .Replace(@"\r", "");//json中不能存在\r,使用Replace对不需要的\r进行替换
            if (IsEncode)
            {
                // UrlEncode percent-encodes the braces, quotes and backslashes and turns spaces
                // into plus signs.
                jsonStr = HttpUtility.UrlEncode(jsonStr);//进行网页字符的转换
            }
            return jsonStr;
        }

    }

    /// <summary>
    /// 坐标系(对应的xml文件)
    /// </summary>
    public class XmlCoordinateSystem : INotifyPropertyChanged
    {
        #region Fields

        private string m_AreaDescription;
        private string m_AreaDetail;
        private string m_Class;
        private string m_CoordinateSystemDescription;
        private string m_CoordinateSystemName;
        private BoundingBox m_XYExtent;
        private string m_CoordinateUnits;
        private int m_WKID;
        private string m_Information;
        #endregion

        /// <summary>
        /// XmlSerializer maps each property to the child element of that name. WKID is parsed as an
        /// int, so non-numeric text makes the whole read throw.
        /// </summary>
        [XmlElement("AreaDescription")]


        public string AreaDescription
        {
            get { return m_AreaDescription; }
            set
            {
                m_AreaDescription = value;
                // Each setter raises PropertyChanged on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged("AreaDescription");
            }
        }

        [XmlElement("AreaDetail")]


        public string AreaDetail
        {
            get { return m_AreaDetail; }
            set
            {
                m_AreaDetail = value;
                OnPropertyChanged("AreaDetail");
            }
        }

        [XmlElement("Class")]


        public string Class
        {
            get { return m_Class; }
            set
            {
                m_Class = value;
                OnPropertyChanged("Class");
            }
        }

        [XmlElement("CoordinateSystemDescription")]


        public string CoordinateSystemDescription
        {
            get { return m_CoordinateSystemDescription; }
            set
            {
                m_CoordinateSystemDescription = value;
                OnPropertyChanged("CoordinateSystemDescription");
            }
        }

        [XmlElement("CoordinateSystemName")]


        public string CoordinateSystemName
        {
            get { return m_CoordinateSystemName; }
            set
            {
                m_CoordinateSystemName = value;
                OnPropertyChanged("CoordinateSystemName");
            }

        }

        [XmlElement("XYExtent")]
        public BoundingBox XYExtent
        {
            get { return m_XYExtent; }
            set
            {
                m_XYExtent = value;
                OnPropertyChanged("XYExtent");
            }

        }

        [XmlElement("CoordinateUnits")]

        public string CoordinateUnits
        {
            get { return m_CoordinateUnits; }
            set
            {
                m_CoordinateUnits = value;
                OnPropertyChanged("CoordinateUnits");
            }
        }

        [XmlElement("WKID")]


        public int WKID
        {
            get { return m_WKID; }
            set
            {
                m_WKID = value;
                OnPropertyChanged("WKID");
            }
        }

        [XmlElement("Information")]

        public string Information
        {
            get { return m_Information; }
            set
            {
                m_Information = value;
                OnPropertyChanged("Information");
            }
        }

        #region PropertyChanged/ OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When this is called with no argument, CallerMemberName supplies the calling member's
        /// name. The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        protected internal virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// 地理坐标系集合对应的xml
    /// </summary>
    [XmlRoot("GeographicCoordinateSystems")]
    public class XmlGeographicCoordinateSystem
    {
        /// <summary>
        /// With XmlElement and no XmlArray wrapper, each XmlCoordinateSystem element sits directly
        /// under the root element.
        /// </summary>
        [XmlElement("XmlCoordinateSystem")]
        public List<XmlCoordinateSystem> GeographicCoordinateSystemList { get; set; }
    }
    /// <summary>
    /// 投影坐标系集合对应的xml
    /// </summary>
    [XmlRoot("ProjectedCoordinateSystems")]
    public class XmlProjectedCoordinateSystem
    {
        [XmlElement("XmlCoordinateSystem")]
        public List<XmlCoordinateSystem> ProjectedCoordinateSystemList { get; set; }
    }
    /// <summary>
    /// 垂直坐标系集合对应的xml
    /// </summary>
    [XmlRoot("VerticalCoordinateSystems")]
    public class XmlVerticalCoordinateSystem
    {
        [XmlElement("XmlCoordinateSystem")]
        public List<XmlCoordinateSystem> VerticalCoordinateSystemList { get; set; }
    }

}
