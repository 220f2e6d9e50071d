using ArcGIS.WorldMapImage;
using CADFramework;
using CADFramework.Common;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Application = Gssoft.Gscad.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace ArcGIS.Common
{
    /// <summary>
    /// Custom method extension
    /// </summary>
    public static class Ext
    {
        #region PUBLIC_METHODS

        /// <summary>
        /// Get enum description from a specify enum
        /// Sample
        /// Specify enum type
        /// FirstName = 1,
        ///  [Description("This is LastName in enum")]
        ///  LastName = 2,
        /// get description with ex: var species = SpeciesName.LastName.GetDescription();
        /// Return "This ist LastName in enum"
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum val)
        {
            object[] attributes = val.GetType().GetMember(val.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            return (attributes != null && attributes.Length == 1)
                ? (attributes.Single() as DescriptionAttribute).Description
                : val.ToString();
        }

        /// <summary>
        /// Translate the string headers and contents of the child controls
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="langDict"></param>
        public static void Translate(this DependencyObject obj, ResourceDictionary langDict)
        {
            if (langDict == null)
                return;

            if (VisualTreeHelper.GetChildrenCount(obj) <= 0)
                return;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is HeaderedContentControl)
                {
                    var header = child as HeaderedContentControl;

                    if (header.Header is string)
                        header.Header = langDict.Translate(header.Header);
                }
                else if (child is ContentControl)
                {

                    var content = child as ContentControl;
                    if (content.Content is string)
                    {
                        content.Content = langDict.Translate(content.Content);
                    }

                    if (content.ContextMenu != null)
                    {
                        for (int j = 0; j < content.ContextMenu.Items.Count; j++)
                        {
                            if (content.ContextMenu.Items[j] is Separator)
                                continue;

                            (content.ContextMenu.Items[j] as MenuItem).Header = langDict.Translate((content.ContextMenu.Items[j] as MenuItem).Header);
                        }

                    }
                }
                else if (child is ComboBox)
                {
                    continue;
                }

                child.Translate(langDict);
            }
        }

        /// <summary>
        /// Get the value from the language dictionary by content
        /// </summary>
        /// <param name="langDict"> Language dictionary contains local or world view naming</param>
        /// <param name="content"> Control content (button, text) </param>
        /// <returns> A suitable string by name</returns>
        public static string Translate(this ResourceDictionary langDict, object content)
        {
            if (content == null)
                return null;

            var cont = langDict[content];

            if (cont == null)
                return content.ToString();

            return cont.ToString();
        }

        /// <summary>
        /// Get the current view port number
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>
        public static int CurrentViewportNumber(this Editor ed)
        {
            var resBuf = Application.GetSystemVariable("CVPORT");
            if (resBuf != null)
                return (short)resBuf;
            return 0;
        }

        /// <summary>
        /// Convert MapLayerInfo to Json map image detail
        /// </summary>
        /// <param name="mapLayerInfo"></param>
        /// <param name="szMapUri"></param>
        /// <param name="szAboutMapUrl"></param>
        /// <param name="szCurrentDocName"></param>
        /// <returns></returns>
        public static JsonMapImageDetail ToJsonMapImageDetail(this MapLayerInfo mapLayerInfo, string szMapUri, string szAboutMapUrl, string szCurrentDocName)
        {
            JsonMapImageDetail jMapImgDetail = new JsonMapImageDetail();

            jMapImgDetail.Dynamic = true;
            jMapImgDetail.LayerId = mapLayerInfo.MapLayerList[0].ID;
            jMapImgDetail.LayerType = new JsonLayerType { DisplayName = "MapImageServiceLayer", Value = 2 };
            jMapImgDetail.Name = mapLayerInfo.MapLayerList[0].Name;
            jMapImgDetail.PortalItemId = szAboutMapUrl.Substring(szAboutMapUrl.IndexOf("=") + 1);
            jMapImgDetail.PortalUri = "https://www.arcgis.com/";
            jMapImgDetail.AboutMapUri = szAboutMapUrl;
            jMapImgDetail.SourceUri = szMapUri;
            jMapImgDetail.Transparency = 30;
            jMapImgDetail.Version = 1;
            jMapImgDetail.Visible = true;
            jMapImgDetail.IsSupportIdentify = mapLayerInfo.Capabilities.Contains("Query,Data");
            jMapImgDetail.TileMapDic = new Dictionary<int, TileMap>();

            var viewportNumberList = CadHelper.GetAllViewportNumber();
            foreach (var viewportNumber in viewportNumberList)
            {
                jMapImgDetail.TileMapDic.Add(viewportNumber,
                    new TileMap
                    {
                        ViewportNumber = viewportNumber,
                        Owner = szCurrentDocName,
                        CurrentBounding = new CADFramework.Common.BoundingBox(),
                        MapUri = szMapUri,
                        MapGUID = Guid.NewGuid().ToString().ToUpper(),
                        MapTransparency = jMapImgDetail.Transparency
                    });
            }

            jMapImgDetail.FullExtent = mapLayerInfo.FullExtent;
            mapLayerInfo.MapLayerList.ForEach(layer => jMapImgDetail.SubLayers.Add(new JsonSubLayers { Name = layer.Name, ServiceId = layer.ID, Visible = true }));

            return jMapImgDetail;
        }

        /// <summary>
        /// The box widened to take extents in. A box not started yet becomes extents itself, so
        /// the origin is not taken in.
        /// </summary>
        public static Extents3d Union(this Extents3d? box, Extents3d extents)
        {
            if (box == null)
                return extents;
            Extents3d union = box.Value;
            union.AddExtents(extents);
            return union;
        }

        public static bool IsEquals(this CADFramework.Common.BoundingBox bBox, CADFramework.Common.BoundingBox target)
        {
            return bBox.XMin == target.XMin
                   && bBox.XMax == target.XMax
                   && bBox.YMin == target.YMin
                   && bBox.YMax == target.YMax;
        }

        /// <summary>
        /// Rename the key in dictionary
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="fromKey"></param>
        /// <param name="toKey"></param>
        public static void RenameKey<TKey, TValue>(
            this IDictionary<TKey, TValue> dic,
            TKey fromKey,
            TKey toKey)
        {
            try
            {
                TValue value = dic[fromKey];
                dic.Remove(fromKey);
                dic[toKey] = value;
            }
            catch (Exception ex)
            {

                // ignored
            }
        }
        #endregion
    }
}
