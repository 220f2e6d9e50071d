/*
 * Keeps one map layer drawn as a transient image over a viewport's current view.
 * DrawTransientImageAsync reads the view bounds, builds an export request and downloads the
 * resulting PNG on a worker task. It then draws the PNG through a TransientImageArea, which it
 * creates on first use. EraseTransient removes that image and drops it, so the next draw counts as
 * a first draw. CurrentBounding records the last drawn view so that an unchanged view skips the
 * request.
 */
namespace ArcGIS.WorldMapImage
{
    using ArcGIS.Common;
    using ArcGIS.CoordinateSystem;
    using ArcGIS.TransientHelper;
    using CADFramework;
    using CADFramework.Common;
    using Gssoft.Gscad.EditorInput;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    public class TileMap
    {
        private TransientImageArea m_TransientImage;

        public TileMap()
        {
            this.m_TransientImage = null;
        }

        /// <summary>
        /// Being async void, the method returns to its caller at the first await and hands back no
        /// task to wait on, so several calls can overlap.
        /// </summary>
        public async void DrawTransientImageAsync(bool bIsTransparencyChanged = false)
        {
            bool IsUpdateImage = false;
            string szDownloadUrl = "";
            ImageProperty property = new ImageProperty {
                MapDomain = this.MapUri
            };
            // A fresh file name on every call, so an earlier download is never overwritten. The
            // call downloads and draws its own file, even when a later call has begun meanwhile.
            string szImagePath = $"{ArcGISCommand.ImageDirectoryTempPath}\\{Guid.NewGuid().ToString()}.png";
            // Set before any early return, so CurrentImagePath names this call's file even when
            // nothing is downloaded.
            this.CurrentImagePath = szImagePath;
            BoundingBox boundingBox = new BoundingBox();
            // The viewport's bounds are tried first and the current view is the fallback; if both
            // lookups fail, nothing is drawn.
            if (!CadHelper.GetBoundingByViewportNumber(this.ViewportNumber, out boundingBox) && !CadHelper.GetCurrentViewBounding(out boundingBox))
            {
                return;
            }
            // A second call with the same bounds returns here. The same bounds with
            // bIsTransparencyChanged set to true go on to request the image again.
            if ((!this.CurrentBounding.IsInvalid && ArcGIS.Common.Ext.IsEquals(this.CurrentBounding, boundingBox)) && !bIsTransparencyChanged)
            {
                return;
            }
            property.BBox = $"{boundingBox.XMin},{boundingBox.YMin},{boundingBox.XMax},{boundingBox.YMax}";
            // The coordinate system registered for this document path, if there is one, takes
            // precedence over the WKID 3857 fallback below.
            if (ArcGISCommand.ArcGISInfoDic.Keys.Contains(CADFramework.CadDocument.FullPath))
            {
                property.BBoxSR = CoordinateHelper.GetJsonCoordinate(ArcGISCommand.ArcGISInfoDic[CADFramework.CadDocument.FullPath].CoordinateSystem, true);
            }
            if (string.IsNullOrEmpty(property.BBoxSR))
            {
                property.BBoxSR = CoordinateHelper.GetJsonCoordinate(ArcGISCommand.ProjectedCoordinate.Find(coord => coord.WKID == 3857), false);
            }
            int[] iImgSize = CadHelper.GetImgPropFromBounding(boundingBox);
            property.Size = $"{iImgSize[0]},{iImgSize[1]}";
            property.ImageSR = property.BBoxSR;
            property.Format = ImageProperty.ImageType.PNG32.ToString();
            property.Transparent = true;
            NetHelper.HttpResponseResult hResponseRst = new NetHelper.HttpResponseResult();
            // The kRequestMapImage builder receives seven values in a fixed order: domain, bbox,
            // bbox reference, size, image reference, format and transparent flag.
            NetHelper.HttpRequestParameters hParam = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET) {
                Uri = NetHelper.RequestDict[NetHelper.RequestType.kRequestMapImage](new string[] { property.MapDomain, property.BBox, property.BBoxSR, property.Size, property.ImageSR, property.Format, property.Transparent.ToString() })
            };
            try
            {
                // The request and the download run on a worker task; the code after the await
                // resumes on the captured context, where the drawing is updated.
                await Task.Run(delegate {
                    NetHelper.WebRequestInvoke(hParam, out hResponseRst);
                    if (hResponseRst.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(hResponseRst.Body))
                    {
                        return;
                    }
                    // A body that is not JSON makes Parse throw, and the catch below absorbs the
                    // exception, so nothing is drawn.
                    JObject jResponse = JObject.Parse(hResponseRst.Body);
                    szDownloadUrl = (string) jResponse["href"];
                    // Drawing goes ahead only once the image file has been downloaded; a failed
                    // request, an empty body or an empty href leave IsUpdateImage false.
                    if (string.IsNullOrEmpty(szDownloadUrl))
                    {
                        return;
                    }
                    IsUpdateImage = NetHelper.DownloadFile(szDownloadUrl, szImagePath);
                });
                // If the active document changed during the download, the image is not drawn into
                // the new document.
                if (!IsUpdateImage || (this.Owner != CADFramework.CadDocument.FullPath))
                {
                    return;
                }
                if (this.Abort)
                {
                    return;
                }
                bool bFirstDraw = false;
                if (this.m_TransientImage == null)
                {
                    this.m_TransientImage = new TransientImageArea();
                    bFirstDraw = true;
                }
                // MapTransparency is a percentage; for example, 30 gives alpha 0.7 × 255 rounded
                // to 178.
                byte transparency = ImageHelper.CadTransparencyToImageTransparency(this.MapTransparency);
                this.m_TransientImage.UpdateImage(this.MapGUID, szImagePath, this.ViewportNumber, transparency, boundingBox, bFirstDraw);
                CADFramework.Cad.Editor.UpdateScreen();
                // Recorded only after a successful draw, so a failed or skipped download keeps the
                // old bounds and the next call tries again.
                this.CurrentBounding = boundingBox;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when there is nothing to erase or when erasing worked. If erasing throws,
        /// the image reference is kept and false is returned.
        /// </summary>
        public bool EraseTransient()
        {
            if (this.m_TransientImage == null)
            {
                return true;
            }
            try
            {
                this.m_TransientImage.EraseImage(this.MapGUID);
                this.m_TransientImage = null;
                CADFramework.Cad.Editor.UpdateScreen();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool Abort { get; set; }

        public BoundingBox CurrentBounding { get; set; }

        public string CurrentImagePath { get; private set; }

        public string MapGUID { get; set; }

        public int MapTransparency { get; set; }

        public string MapUri { get; set; }

        public string Owner { get; set; }

        public TransientImageArea TransientImage
        {
            get
            {
                return this.m_TransientImage;
            }
        }

        public int ViewportNumber { get; set; }
    }
}
