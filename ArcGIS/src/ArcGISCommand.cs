/*
 * Runs a GIS plug-in for the CAD host. It registers the ESRI_ commands and keeps one
 * ArcGISInformation record per open drawing in the static ArcGISInfoDic, keyed by the drawing's
 * full path. Commands and document-reactor handlers read and change the current drawing's record.
 * When a drawing is about to be saved, the record is written into entries of its named object
 * dictionary, and DetectArcGISDictionary reads those entries back when a drawing opens or the
 * plug-in loads. Map image services become per-viewport transient tile maps, and feature services
 * become locked CAD layers of polylines that carry their attributes in extension dictionaries;
 * both are fetched over HTTP through NetHelper. Initialize has to run before any command, because
 * it loads the coordinate lists and creates the record dictionary, palette and timer that the rest
 * of the code indexes.
 */
using ArcGIS.CoordinateSystem;
using ArcGIS.Common;
using ArcGIS.DocumentFeature;
using ArcGIS.Forms;
using ArcGIS.TransientHelper;
using ArcGIS.UserControls;
using ArcGIS.WebFeature;
using ArcGIS.WorldMapImage;
using CADFramework;
using CADFramework.Common;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Colors;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RxManaged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using static ArcGIS.CoordinateSystem.CoordinateHelper;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace ArcGIS
{
    /// <summary>
    /// Static members hold state shared by every command and handler. Instance fields hold the
    /// palette's theme dictionaries and the name of the drawing the palette currently shows, and
    /// they are used only by the event handlers registered in Initialize.
    /// </summary>
    public class ArcGISCommand : RxEntryPoint<ArcGISLocalSetting>
    {
        /// <summary>
        /// Taken from the palette's merged dictionaries in Initialize and kept here, because the
        /// theme handler clears MergedDictionaries and must still be able to add these three
        /// objects back.
        /// </summary>
        private ResourceDictionary darkTheme;
        private ResourceDictionary lightTheme;
        private ResourceDictionary commonStyle;
        /// <summary>
        /// Full path of the drawing whose layers the palette shows. OnDocumentActivated compares it
        /// to skip a redundant refresh, and OnDocumentBeginSave compares it to detect that Save As
        /// gave the drawing a new path.
        /// </summary>
        private string m_currentDocName;

        public override ApplicationSoftID appId()
        {
            return ApplicationSoftID.GSCAD;
        }

        public override Assembly assembly()
        {
            return Assembly.GetExecutingAssembly();
        }
        #region Command List
        /// <summary>
        /// Each command method hands an Entry_ method or lambda to RunCommand. These all return 1
        /// when they complete and 0 when they stop early.
        /// </summary>
        [CommandMethod("ESRI_ImportSchema")]
        public void ESRI_ImportSchema()
        {
            RunCommand(Entry_ImportSchema);
        }

        [CommandMethod("ESRI_SelectCoordinateSystem")]
        public void SelectCoordinateSystem()
        {
            RunCommand(Entry_SelectCoordinateSystem);
        }

        [CommandMethod("ESRI_CoordinateList")]
        public void ShowCoordinateList()
        {
            RunCommand(Entry_CoordinateList);
        }

        [CommandMethod("ESRI_CoordinateTransform")]
        public void CoordinateTransform()
        {
            RunCommand(Entry_CoordinateTransform);
        }

        [CommandMethod("ESRI_RemoveCoordinate")]
        public void RemoveCoordinate()
        {
            RunCommand(Entry_RemoveCoordinate);
        }

        [CommandMethod("ESRI_SelectMapImage")]
        public void SelectMapImage()
        {
            RunCommand(Entry_SelectMapImage);
        }

        [CommandMethod("ESRI_SetProjectAreaFromView")]
        public void SetProjectAreaFromView()
        {
            RunCommand(Entry_SetProjectAreaFromView);
        }

        [CommandMethod("ESRI_SetProjectAreaFromArea")]
        public void SetProjectAreaFromArea()
        {
            RunCommand(Entry_SetProjectAreaFromArea);
        }

        [CommandMethod("ESRI_ZoomToProjectArea")]
        public void ZoomToProjectArea()
        {
            RunCommand(Entry_ZoomToProjectArea);
        }

        [CommandMethod("ESRI_AddDataByUrl")]
        public void AddDataByUrl()
        {
            RunCommand(Entry_AddDataByUrl);
        }

        [CommandMethod("ESRI_Content")]
        public void ShowContentPalette()
        {
            // The palette exists only after Initialize has created it. Before that the command
            // returns 0 and shows nothing.
            RunCommand(() =>
            {
                if (ContentPalette != null)
                    ContentPalette.Visible = true;
                else
                    return 0;
                return 1;
            });
        }

        [CommandMethod("ESRI_Locate")]
        public void ShowLocationPalette()
        {
            // Opens the palette and then switches it to its location control. The order matters
            // because the control is shown inside the palette that was just made visible.
            RunCommand(() =>
            {
                if (ContentPalette == null)
                    return 0;
                ContentPalette.Visible = true;
                ContentPalette.ShowLocationControl();
                return 1;
            });
        }

        /// <summary>
        /// UsePickSet lets objects selected before the command starts reach IdentifyFeature, which
        /// reads them with SelectImplied.
        /// </summary>
        [CommandMethod("ESRI_IdentifyFeatures", CommandFlags.UsePickSet)]
        public void ESRI_IdentifyFeatures()
        {
            RunCommand(() => { return IdentifyFeature(); });
        }

        [CommandMethod("ESRI_ATTRIBUTESTABLE")]
        public void ShowAttributesTable()
        {
            // Called with no names, so the table opens with empty web feature and sublayer
            // arguments.
            RunCommand(() => { return OpenAttributesTable(); });
        }

        [CommandMethod("ESRI_Snapshot")]
        public void Snapshot()
        {
            RunCommand(() => { return Entry_Snapshot(); });
        }

        #endregion

        #region Command
        /// <summary>
        /// Only prints the unavailable message, and it still reports success with 1.
        /// </summary>
        public static int Entry_ImportSchema()
        {
            CadConsole.WriteLine(L("This function is unavailable!") + "\n");
            return 1;
        }

        /// <summary>
        /// Lets the user pick a coordinate system for the current drawing. The choice is stored in
        /// that drawing's record, and the project area is reset to the chosen system's full XY
        /// extent.
        /// </summary>
        public static int Entry_SelectCoordinateSystem()
        {
            // Both projected and geographic lists must have loaded, or the selector would have
            // nothing to offer.
            if (ProjectedCoordinate.Count == 0 || GeographicCoordinate.Count == 0)
            {
                CadConsole.WriteLine(L("Initialize coordinate system failed!") + "\n");
                return 0;
            }

            // The coordinate system cannot be changed once web feature layers exist, because their
            // geometry is already in that system.
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath) ||
                ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Count != 0)
            {
                CadConsole.WriteLine(L("Unable to set coordinate system!") + "\n");
                return 0;
            }

            var coordinateSelector = new Forms.CoordinateSystemSelector
            {
                ShowInTaskbar = false,
            };
            // Making the CAD main window the owner of the WPF dialog keeps the modal dialog tied
            // to the host window. Every dialog in this class is opened the same way.
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(coordinateSelector);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            // ShowDialog returns a nullable bool. Cancel or closing the window gives false or
            // null, and either one ends the command with 0 and changes nothing.
            if (coordinateSelector.ShowDialog() != true)
                return 0;

            // The key check above guarantees the record exists, so this index cannot throw.
            ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem = coordinateSelector.CrdnSystem;
            // SetProjectArea draws the new area and replaces the old one, so an area chosen under
            // an earlier system is discarded.
            SetProjectArea(coordinateSelector.CrdnSystem.XYExtent);
            CadConsole.WriteLine(string.Format(L("Set coordinate system to {0} successed!") + "\n",
                coordinateSelector.CrdnSystem.CoordinateSystemName));
            return 1;
        }

        /// <summary>
        /// Shows the Information text of the current system. This is the same text that is stored
        /// in ESRI_PRJ and matched again when the drawing loads.
        /// </summary>
        public static int Entry_CoordinateList()
        {
            // A drawing without a record returns 0 and prints nothing.
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;
            if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
            {
                CadConsole.WriteLine(L("No coordinate system assigned!") + "\n");
                return 0;
            }
            MessageBox.Show(ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.Information,
                L("Current Coordinate System"), MessageBoxButton.OK, MessageBoxImage.Information);
            return 1;
        }

        /// <summary>
        /// Downloads every web feature service of the current drawing again into a separate DWG
        /// chosen in the dialog, projected into the dialog's output system. It then writes the same
        /// ESRI_ dictionaries into that file, so the output opens with its GIS data. The current
        /// drawing is not modified.
        /// </summary>
        public static int Entry_CoordinateTransform()
        {

            // DWGTITLED 0 means the drawing has never been saved, so it has no folder in which to
            // write output.
            if ((short)Cad.SysVar["DWGTITLED"] == 0)
            {
                CadConsole.WriteLine(L("Please save the DWG file first.") + "\n");
                return 0;
            }
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath) ||
                ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
            {
                CadConsole.WriteLine(L("No coordinate system assigned!") + "\n");
                return 0;
            }

            // The source system only supplies the name shown as the source in the dialog.
            var srcCrdn = ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem;
            var coordinateSelector = new Forms.CoordinateTransform(srcCrdn.CoordinateSystemName)
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(coordinateSelector);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            if (coordinateSelector.ShowDialog() != true)
                return 0;

            string savePath = coordinateSelector.FileSavePath;

            // A blank drawing is created first when the target is missing, so ReadDwgFile always
            // has a file to open.
            StringExtensions.EnsurePathExist(savePath, true);
            if (!File.Exists(savePath))
            {
                // Database(true, false) builds a database with the default objects, so saving it
                // produces a valid empty DWG for ReadDwgFile to open.
                using (Database emptyDb = new Database(true, false))
                {
                    emptyDb.SaveAs(savePath, DwgVersion.Newest);
                }
            }

            // Database(false, false) starts empty and is filled by ReadDwgFile. After the
            // transaction commits, the same path is saved again with the new content.
            using (Database db = new Database(false, false))
            {
                db.ReadDwgFile(savePath, FileOpenMode.OpenForReadAndAllShare, false, null);
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    // Receives the layer records built for the external database. In external mode
                    // AddWebFeatureLayer adds them only to this map and never to ArcGISInfoDic.
                    Dictionary<string, WebFeatureLayerInfo> webFeatureList = new Dictionary<string, WebFeatureLayerInfo>();
                    // Every layer of one service carries the same ConnectionURL and each call adds all
                    // of that service's layers, so it is called once per distinct url.
                    ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Values.Select(webFeature => webFeature.ConnectionURL).Distinct().ToList().ForEach(szConnectionURL =>
                    {
                        // ConnectionURL is stored as the service url plus "/0", so dropping the
                        // last two characters gives back the service url. For example
                        // "…/FeatureServer/0" becomes "…/FeatureServer".
                        AddWebFeatureLayer(szConnectionURL.Remove(szConnectionURL.Length - 2), trans, ref webFeatureList, false, db, coordinateSelector.OutputCrdn);
                    });

                    // The current drawing's map layer list is serialized as it is, with no
                    // reprojection to the output system.
                    JsonMapLayerSettings jsonMapDetail = new JsonMapLayerSettings();
                    jsonMapDetail.MapDetails = ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers;
                    string jsonResult = "";
                    // If serialization throws, the exception is swallowed and jsonResult stays
                    // empty, so an empty ESRI_MAPLAYERS text is written.
                    try
                    {
                        jsonResult = JsonConvert.SerializeObject(jsonMapDetail);
                    }
                    catch (Exception e)
                    {
                    }

                    // Same three-item layout as OnDocumentBeginSave: lower-left corner,
                    // upper-right corner, projection text. Here the output system's full XY extent
                    // is always used and never a project area.
                    List<object> extentlist = new List<object>();
                    extentlist.Add(coordinateSelector.OutputCrdn.XYExtent.Pt3dLB);
                    extentlist.Add(coordinateSelector.OutputCrdn.XYExtent.Pt3dRT);
                    extentlist.Add(coordinateSelector.OutputCrdn.Information);

                    // Passing db sends every write to the output file's named object dictionary
                    // instead of the open drawing.
                    AddDictionaryData(ArcGISDicKey.ESRI_DOMAINS, null, trans, db);
                    AddDictionaryData(ArcGISDicKey.ESRI_EXTENT, extentlist, trans, db);
                    AddDictionaryData(ArcGISDicKey.ESRI_EXTENT_VISIBLE, ArcGISInfoDic[CadDocument.FullPath].ExtentVisible, trans, db);
                    AddDictionaryData(ArcGISDicKey.ESRI_PRJ, coordinateSelector.OutputCrdn.Information, trans, db);
                    SaveWebFeatureDictionary(trans, webFeatureList, db);
                    AddDictionaryData(ArcGISDicKey.ESRI_MAPLAYERS, jsonResult, trans, db);

                    // The commit has to come before SaveAs, so that the new dictionaries and
                    // entities are part of the saved file.
                    trans.Commit();
                }
                db.SaveAs(savePath, DwgVersion.Newest);
            }

            CadConsole.WriteLine(L("Transform successed!") + "\n");
            return 1;
        }

        /// <summary>
        /// The coordinate system can be removed only while the drawing has no web feature layers.
        /// Map layers do not block removal.
        /// </summary>
        public static int Entry_RemoveCoordinate()
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;
            if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null ||
                ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Count != 0)
            {
                CadConsole.WriteLine(L("Unable to remove coordinate system!") + "\n");
                return 0;
            }

            // The message is printed before the field is cleared, because it reads the name from
            // the system being removed.
            CadConsole.WriteLine(string.Format(L("Remove {0} coordinate system successed!") + "\n",
                ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.CoordinateSystemName));
            ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem = null;
            return 1;
        }

        /// <summary>
        /// Adds the map service picked in the dialog, together with its about link.
        /// </summary>
        public static int Entry_SelectMapImage()
        {
            var mapImgSelector = new Forms.MapImageSelector
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(mapImgSelector);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            if (mapImgSelector.ShowDialog() != true)
                return 0;

            AddMapLayer(mapImgSelector.MapUri, mapImgSelector.AboutMapUrl);
            return 1;
        }

        /// <summary>
        /// Takes the current viewport's visible bounds as the project area. A coordinate system has
        /// to be set first.
        /// </summary>
        public static int Entry_SetProjectAreaFromView()
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;

            if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
            {
                CadConsole.WriteLine(L("Please set a coordinate system before generate project area.") + "\n");
                return 0;
            }

            // Tiled viewport data is written into the database first, so the bounds read below
            // come from the current views. Any failure there is ignored and the stored bounds are
            // read anyway.
            try
            {
                using (Cad.LockDocument)
                    Cad.Editor.UpdateTiledViewportsInDatabase();
            }
            catch (Exception e)
            {
            }

            // If GetBoundingByViewportNumber fails, the command returns 0 and the old project area
            // stays.
            if (!CadHelper.GetBoundingByViewportNumber(Ext.CurrentViewportNumber(Cad.Editor), out BoundingBox bBox))
                return 0;
            SetProjectArea(bBox);

            return 1;
        }

        /// <summary>
        /// Lets the user drag a rectangle and stores it as the project area. A coordinate system
        /// has to be set first.
        /// </summary>
        public static int Entry_SetProjectAreaFromArea()
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;

            if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
            {
                CadConsole.WriteLine(L("Please set a coordinate system before generate project area.") + "\n");
                return 0;
            }

            JigHelper.RectangleJig rectJig = new JigHelper.RectangleJig();
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return 0;
            // The jig takes two drags: the first corner and then the opposite corner.
            rectJig.SetCount(1);
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return 0;

            // The rectangle corners can come in any order, so min and max give the box whatever
            // direction the drag went.
            Polyline rect = rectJig.Entity as Polyline;
            // Example: corners picked at (10, 50) and then (0, 20) give XMin 0, YMin 20, XMax 10
            // and YMax 50.
            var arrX = new double[]
            {
                rect.GetPoint2dAt(0).X,
                rect.GetPoint2dAt(1).X,
                rect.GetPoint2dAt(2).X,
                rect.GetPoint2dAt(3).X
            };
            var arrY = new double[]
            {
                rect.GetPoint2dAt(0).Y,
                rect.GetPoint2dAt(1).Y,
                rect.GetPoint2dAt(2).Y,
                rect.GetPoint2dAt(3).Y
            };
            BoundingBox bBox = new BoundingBox();
            bBox.XMin = arrX.Min();
            bBox.YMin = arrY.Min();
            bBox.XMax = arrX.Max();
            bBox.YMax = arrY.Max();

            // The jig's polyline is needed only for its corner coordinates, so it is disposed as
            // soon as they have been read.
            rect.Dispose();
            rectJig.Entity.Dispose();

            SetProjectArea(bBox);
            return 1;
        }

        /// <summary>
        /// Zooms to the stored project area's bounding box. A drawing without a record or without
        /// an area gets the same message.
        /// </summary>
        public static int Entry_ZoomToProjectArea()
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath) ||
                ArcGISInfoDic[CadDocument.FullPath].ProjectArea == null)
            {
                CadConsole.WriteLine(L("No project area assigned.") + "\n");
                return 0;
            }
            CadHelper.ZoomToView(ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding);
            return 1;
        }

        /// <summary>
        /// The dialog decides whether the url is added as a map image layer or imported as a
        /// feature service.
        /// </summary>
        public static int Entry_AddDataByUrl()
        {
            var inputUrl = new Forms.AddDataByUrl
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(inputUrl);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            if (inputUrl.ShowDialog() != true)
                return 0;

            if (inputUrl.IsAddMapLayer)
            {
                AddMapLayer(inputUrl.Url);
            }
            else
            {
                // The feature import runs in one transaction on the active drawing. The map passed
                // by ref stays empty, because without an external database AddWebFeatureLayer
                // records layers directly in ArcGISInfoDic.
                using (Transaction trans = Cad.StartTransaction)
                {
                    Dictionary<string, WebFeatureLayerInfo> webFeatureList =
                    new Dictionary<string, WebFeatureLayerInfo>();
                    AddWebFeatureLayer(inputUrl.Url, trans, ref webFeatureList);
                    trans.Commit();
                }
            }
            return 1;
        }

        /// <summary>
        /// Captures the screen, crops it to a picked rectangle, saves it as a JPEG beside the
        /// drawing and inserts it as a raster image that covers the rectangle.
        /// </summary>
        public static int Entry_Snapshot()
        {
            // The drawing must have been saved, because the image path is built from its folder
            // and name.
            if ((short)Cad.SysVar["DWGTITLED"] == 0)
            {
                CadConsole.WriteLine(L("Please save the DWG file first.") + "\n");
                return 0;
            }
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;

            JigHelper.RectangleJig rectJig = new JigHelper.RectangleJig();
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return 0;
            rectJig.SetCount(1);
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return 0;

            Polyline rect = rectJig.Entity as Polyline;
            var arrX = new double[]
            {
                rect.GetPoint2dAt(0).X,
                rect.GetPoint2dAt(1).X,
                rect.GetPoint2dAt(2).X,
                rect.GetPoint2dAt(3).X
            };
            var arrY = new double[]
            {
                rect.GetPoint2dAt(0).Y,
                rect.GetPoint2dAt(1).Y,
                rect.GetPoint2dAt(2).Y,
                rect.GetPoint2dAt(3).Y
            };
            BoundingBox bBox = new BoundingBox
            {
                XMin = arrX.Min(),
                YMin = arrY.Min(),
                XMax = arrX.Max(),
                YMax = arrY.Max()
            };

            rect.Dispose();
            rectJig.Entity.Dispose();

            System.Drawing.Bitmap scaledImage = null;
            // The GUID in the file name keeps each snapshot from overwriting an earlier one in the
            // drawing's folder.
            string imgFilePath = string.Format("{0}\\{1}_{2}.jpg", CadDocument.DocumentPath,
                CadDocument.DocumentNameWithoutExtension, Guid.NewGuid());

            // The desktop window's client rectangle gives the capture size. Its device context is
            // copied into a compatible bitmap through a memory DC.
            var hwnd = CommonHelper.GetDesktopWindow();
            CommonHelper.RECT rect1;
            CommonHelper.GetClientRect(hwnd, out rect1);

            IntPtr hdc = CommonHelper.GetWindowDC(hwnd);
            IntPtr bmp = CommonHelper.CreateCompatibleBitmap(hdc, rect1.Width, rect1.Height);
            IntPtr memdc = CommonHelper.CreateCompatibleDC(hdc);
            CommonHelper.SelectObject(memdc, bmp);
            // SRCCOPY copies the source pixels unchanged into the memory bitmap, starting at the
            // desktop's top-left corner.
            CommonHelper.BitBlt(memdc, rect1.left, rect1.top, rect1.Width, rect1.Height, hdc, 0, 0, CommonHelper.SRCCOPY);

            // The desktop window is captured, and CutPicture then crops it to the picked box.
            System.Drawing.Bitmap bitMap = System.Drawing.Image.FromHbitmap(bmp);
            CommonHelper.ReleaseDC(hwnd, hdc);
            CommonHelper.DeleteDC(memdc);
            CommonHelper.DeleteObject(bmp);
            
            CommonHelper.CutPicture(bitMap, bBox, out scaledImage);
            bitMap.Dispose();
            // Saved as JPEG with the default encoder settings, then the cropped image is disposed,
            // since the file alone is needed for insertion.
            scaledImage.Save(imgFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
            scaledImage.Dispose();

            // Placed at the box's lower-left corner. Width and height are converted with
            // Convert.ToInt32, which rounds halves to even, so a width of 12.5 becomes 12 and 13.5
            // becomes 14.
            if (!CadHelper.InsertRasterImage(imgFilePath, bBox.Pt3dLB,
                Convert.ToInt32(bBox.Width), Convert.ToInt32(bBox.Height)))
            {
                CadConsole.WriteLine(L("Insert raster image failed!") + "\n");
                return 0;
            }
            return 1;
        }
        #endregion
        #region Public Property

        /// <summary>
        /// Backing lists filled by InitCoordinateResources in Initialize. The vertical list is
        /// loaded with them but has no public property.
        /// </summary>
        private static List<XmlCoordinateSystem> m_CoordinateList;
        private static List<XmlCoordinateSystem> m_ProjectedCoordinateList;
        private static List<XmlCoordinateSystem> m_GeographicCoordinateList;
        private static List<XmlCoordinateSystem> m_VerticalCoordinateList;
        /// <summary>
        /// The reactor that raises the document, view, command-end and object-modified events
        /// handled below. Handlers are added in Initialize and removed in Terminate.
        /// </summary>
        private static DocReactor m_docReactor;
        /// <summary>
        /// The single content palette shared by all drawings. Its contents are cleared and refilled
        /// when the active drawing changes.
        /// </summary>
        private static ContentPaletteSet m_palette;

        public static List<XmlCoordinateSystem> CoordinateList
        {
            get { return m_CoordinateList; }
            private set { m_CoordinateList = value; }
        }
        public static List<XmlCoordinateSystem> ProjectedCoordinate
        {
            get { return m_ProjectedCoordinateList; }
            private set { m_ProjectedCoordinateList = value; }
        }
        public static List<XmlCoordinateSystem> GeographicCoordinate
        {
            get { return m_GeographicCoordinateList; }
            private set { m_GeographicCoordinateList = value; }
        }

        public static ContentPaletteSet ContentPalette
        {
            get { return m_palette; }
            private set { m_palette = value; }
        }
        /// <summary>
        /// Fixed palette id. It is passed to the palette constructor and searched for in the host
        /// profile text by EnsurePaletteGuidRecorded.
        /// </summary>
        private const string PaletteGuid = "{93053715-452F-46E9-8872-EA01A0E28A33}";
        /// <summary>
        /// One record per open drawing, keyed by full path. Initialize creates it, the document
        /// handlers add, rename and remove entries, and code that indexes it without a key check
        /// relies on the current drawing being registered.
        /// </summary>
        public static Dictionary<string, ArcGISInformation> ArcGISInfoDic { get; set; }
        /// <summary>
        /// Per-session folder under TEMP, created in Initialize and deleted recursively in
        /// Terminate.
        /// </summary>
        public static string ImageDirectoryTempPath { get; private set; }
        #endregion

        #region Event Reactor

        /// <summary>
        /// Order matters: the coordinate lists come before anything that looks up a system, the
        /// record dictionary before the open drawing is registered, the palette before it is
        /// themed, and all of these before DetectArcGISDictionary reads the drawing.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            InitCoordinateResources(out m_ProjectedCoordinateList, out m_GeographicCoordinateList,
                out m_VerticalCoordinateList, out m_CoordinateList);

            // Fills NetHelper.RequestDict, whose url builders are used by every web request in
            // this class.
            NetHelper.InitRequestDictionary();

            // The dictionary is new at this point, so the Contains check below always passes and
            // the open drawing is always registered.
            ArcGISInfoDic = new Dictionary<string, ArcGISInformation>();
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
            {
                ArcGISInfoDic.Add(CadDocument.FullPath, new ArcGISInformation());
                m_currentDocName = CadDocument.FullPath;
            }

            // Every handler added here is removed again in Terminate, in the same order.
            m_docReactor = new DocReactor();
            m_docReactor.OnDocumentCreated += M_docReactor_OnDocumentCreated;
            m_docReactor.OnDocumentActivated += M_docReactor_OnDocumentActivated;
            m_docReactor.OnDocumentBeginSave += M_docReactor_OnDocumentBeginSave;
            m_docReactor.OnDocumentDestroyed += M_docReactor_OnDocumentDestroyed;
            m_docReactor.OnViewChanged += M_docReactor_OnViewChanged;
            m_docReactor.OnCommandEnded += M_docReactor_OnCommandEnded;
            m_docReactor.OnDBObjectModified += M_docReactor_OnDBObjectModified;
            // COLORTHEME changes arrive through this host application event rather than the
            // reactor.
            Application.SystemVariableChanged += CADApplication_SystemVariableChanged;

            // Each session gets its own temp image folder, which is deleted with its contents on
            // Terminate.
            ImageDirectoryTempPath = string.Format("{0}\\{1}", System.Environment.GetEnvironmentVariable("TEMP"), Guid.NewGuid());
            StringExtensions.EnsurePathExist(ImageDirectoryTempPath, false);
            // The palette has to exist before EnsurePaletteGuidRecorded and the theme code below,
            // because both use it.
            ContentPalette = new ContentPaletteSet("ArcGIS Contents", PaletteGuid);
            EnsurePaletteGuidRecorded();

            var resource = ContentPalette.control.Ctrl.Resources;
            // The palette's first three merged dictionaries are assumed to be dark, light and
            // common, in that order.
            darkTheme = resource.MergedDictionaries[0];
            lightTheme = resource.MergedDictionaries[1];
            commonStyle = resource.MergedDictionaries[2];
            // COLORTHEME 0 selects the dark resources and any other value the light ones; the
            // common style is added last so that it is applied on top of the theme.
            if (Convert.ToInt32(Cad.SysVar["COLORTHEME"]) == 0)
            {
                resource.MergedDictionaries.Add(darkTheme);
            }
            else
            {
                resource.MergedDictionaries.Add(lightTheme);
            }
            // The common style is added only after the theme has been chosen.
            resource.MergedDictionaries.Add(commonStyle);


            // A new DispatcherTimer starts disabled. OnViewChanged starts it and M_Timer_Tick
            // stops it again.
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 1); //调用间隔：1秒
            m_Timer.Tick += M_Timer_Tick;

            // The drawing open when the plug-in loads gets its saved GIS data back, as drawings opened
            // later do in M_docReactor_OnDocumentCreated.
            DetectArcGISDictionary();
        }

        /// <summary>
        /// Clears the coordinate lists, stops the timer, removes every reactor and system-variable
        /// handler added in Initialize, and deletes the session's temp image folder.
        /// </summary>
        public override void Terminate()
        {
            base.Terminate();
            CoordinateList?.Clear();
            CoordinateList = null;
            ProjectedCoordinate?.Clear();
            ProjectedCoordinate = null;
            GeographicCoordinate?.Clear();
            GeographicCoordinate = null;
            m_Timer.IsEnabled = false;
            m_Timer.Stop();
            m_Timer = null;

            m_docReactor.OnDocumentCreated -= M_docReactor_OnDocumentCreated;
            m_docReactor.OnDocumentActivated -= M_docReactor_OnDocumentActivated;
            m_docReactor.OnDocumentBeginSave -= M_docReactor_OnDocumentBeginSave;
            m_docReactor.OnDocumentDestroyed -= M_docReactor_OnDocumentDestroyed;
            m_docReactor.OnViewChanged -= M_docReactor_OnViewChanged;
            m_docReactor.OnCommandEnded -= M_docReactor_OnCommandEnded;
            m_docReactor.OnDBObjectModified -= M_docReactor_OnDBObjectModified;
            Application.SystemVariableChanged -= CADApplication_SystemVariableChanged;

            // The recursive delete removes the folder together with any images written into it
            // during the session.
            Directory.Delete(ImageDirectoryTempPath, true);
        }

        /// <summary>
        /// Reads the host's roamable profile file as UTF-8 text and looks for the palette id in it.
        /// When the profile is missing or does not list the id, the palette is shown and hidden
        /// once.
        /// </summary>
        private void EnsurePaletteGuidRecorded()
        {
            // ROAMABLEROOTPREFIX gives the roamable root folder, and the profile path is built
            // beneath it.
            string profilePath = Cad.SysVar["ROAMABLEROOTPREFIX"].ToString();
            string profileInfoPath = $"{profilePath}\\Support\\profiles\\profile.gws";
            if (!File.Exists(profileInfoPath))
            {
                // Showing and hiding the palette once makes the host record it in the profile,
                // which is skipped once the profile already lists this palette id.
                ContentPalette.Visible = true;
                ContentPalette.Visible = false;
                return;
            }

            using (FileStream fs = new FileStream(profileInfoPath, FileMode.Open, FileAccess.Read))
            {
                Byte[] profileBytes = new Byte[fs.Length];
                // The whole file is read in one call into a buffer sized to its length.
                fs.Read(profileBytes, 0, profileBytes.Length);
                string szProfileInformation = System.Text.Encoding.UTF8.GetString(profileBytes);
                fs.Close(); fs.Dispose();

                if (szProfileInformation.Contains(PaletteGuid))
                    return;

                ContentPalette.Visible = true;
                ContentPalette.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the palette's merged dictionaries when COLORTHEME changes, making the same dark
        /// or light choice in the same order as Initialize.
        /// </summary>
        private void CADApplication_SystemVariableChanged(
                object sender, SystemVariableChangedEventArgs e)
        {
            // Every other system variable is ignored. EqualNoCase matches the name regardless of
            // case.
            if (!e.Name.EqualNoCase("COLORTHEME"))
                return;
            if (ContentPalette.control.Ctrl.Resources == null)
                return;

            var resources = ContentPalette.control.Ctrl.Resources;
            // Clearing first stops the theme dictionaries from piling up each time the theme is
            // switched.
            resources.MergedDictionaries.Clear();
            if (Convert.ToInt32(Cad.SysVar["COLORTHEME"]) == 0)
            {
                resources.MergedDictionaries.Add(darkTheme);
            }
            else
            {
                resources.MergedDictionaries.Add(lightTheme);
            }
            resources.MergedDictionaries.Add(commonStyle);
        }

        /// <summary>
        /// Registers a newly created or opened drawing, makes it current, empties the palette and
        /// loads any GIS data saved in it. A path that is already registered is left unchanged.
        /// </summary>
        private void M_docReactor_OnDocumentCreated(string szFileName)
        {
            if (ArcGISInfoDic.Keys.Contains(szFileName))
                return;
            ArcGISInfoDic.Add(szFileName, new ArcGISInformation());
            m_currentDocName = szFileName;
            // The palette is cleared before loading, so the palette updates made by
            // DetectArcGISDictionary show only this drawing's layers.
            ContentPalette?.ClearContentPalette();
            DetectArcGISDictionary();
        }

        /// <summary>
        /// Refills the palette from the activated drawing's record: world map layers, web feature
        /// layers, then document feature layers. Unknown drawings and re-activation of the drawing
        /// already shown do nothing.
        /// </summary>
        private void M_docReactor_OnDocumentActivated(string szFileName)
        {
            if (!ArcGISInfoDic.Keys.Contains(szFileName))
                return;
            if (m_currentDocName == szFileName)
                return;
            m_currentDocName = szFileName;

            ContentPalette?.ClearContentPalette();
            ContentPalette?.UpdateWorldImageLayer(ArcGISInfoDic[szFileName].WorldMapLayers);
            ContentPalette?.UpdateWebFeatureLayers(ArcGISInfoDic[szFileName].WebFeatureLayers.Values.ToList());
            ContentPalette?.UpdateDocumentFeatureLayers(ArcGISInfoDic[szFileName].DocumentFeatureLayers.Values.ToList());
        }

        /// <summary>
        /// Writes the drawing's GIS record into its named object dictionary just before the host
        /// saves it, so the data is stored in the DWG and DetectArcGISDictionary can read it back.
        /// </summary>
        private void M_docReactor_OnDocumentBeginSave(string szFileName)
        {
            // During ESRI_CoordinateTransform the data is written into the separate output file,
            // so the begin-save handler must not also write the current drawing's dictionaries.
            if (Cad.SysVar["CMDNAMES"]
                .ToString().CompareNoCase("ESRI_CoordinateTransform") == 0)
            {
                return;
            }
            // Names containing '$' are skipped, so only saves under a real drawing name write the
            // GIS dictionaries.
            if (szFileName.Contains("$"))
                return;
            // Save As gives the drawing a new path, so the per-drawing entry is moved to the new
            // key and every tile map is given the new owner before anything else uses the name.
            if (szFileName != m_currentDocName)
            {
                ArcGISInfoDic.RenameKey(m_currentDocName, szFileName);
                m_currentDocName = szFileName;

                ArcGISInfoDic[szFileName].WorldMapLayers.ForEach(jsonMapDetail =>
                {
                    foreach (int vpNumber in jsonMapDetail.TileMapDic.Keys)
                    {
                        jsonMapDetail.TileMapDic[vpNumber].Owner = szFileName;
                    }
                });
            }
            // The key is checked again after renaming because the entry may never have been
            // registered for this drawing.
            if (!ArcGISInfoDic.Keys.Contains(szFileName))
                return;
            // A drawing whose record reports no GIS data has nothing written by this handler.
            if (!ArcGISInfoDic[szFileName].HaveGISData)
                return;

            // Map layers are saved as a single JSON document. Whatever it contains for TileMapDic
            // is replaced when the drawing loads, because DetectArcGISDictionary rebuilds the tile
            // maps.
            JsonMapLayerSettings jsonMapDetail = new JsonMapLayerSettings();
            jsonMapDetail.MapDetails = ArcGISInfoDic[szFileName].WorldMapLayers;
            string jsonResult = "";
            try
            {
                jsonResult = JsonConvert.SerializeObject(jsonMapDetail);
            }
            catch (Exception e)
            {
            }

            List<Object> extentlist = new List<Object>();
            // Without a project area, the coordinate system's full XY extent is stored instead, so
            // ESRI_EXTENT always holds two corners followed by the projection text.
            if (ArcGISInfoDic[szFileName].ProjectArea == null)
            {
                // HaveGISData is assumed to imply a coordinate system; a null one would throw
                // here.
                extentlist.Add(ArcGISInfoDic[szFileName].CoordinateSystem.XYExtent.Pt3dLB);
                extentlist.Add(ArcGISInfoDic[szFileName].CoordinateSystem.XYExtent.Pt3dRT);
            }
            else
            {
                extentlist.Add(ArcGISInfoDic[szFileName].ProjectArea.Bounding.Pt3dLB);
                extentlist.Add(ArcGISInfoDic[szFileName].ProjectArea.Bounding.Pt3dRT);
            }
            extentlist.Add(ArcGISInfoDic[szFileName].CoordinateSystem.Information);

            // The writes go to the active database. The extent list already holds its three items,
            // which AddDictionaryData indexes by position.
            using (Transaction transaction = Cad.StartTransaction)
            {
                AddDictionaryData(ArcGISDicKey.ESRI_DOMAINS, null, transaction);
                AddDictionaryData(ArcGISDicKey.ESRI_EXTENT, extentlist, transaction);
                AddDictionaryData(ArcGISDicKey.ESRI_EXTENT_VISIBLE, ArcGISInfoDic[szFileName].ExtentVisible, transaction);
                AddDictionaryData(ArcGISDicKey.ESRI_PRJ, ArcGISInfoDic[szFileName].CoordinateSystem.Information, transaction);
                // Web feature layers are saved from the in-memory record, so a layer removed with
                // RemoveWebFeature is also gone from the file after the next save.
                SaveWebFeatureDictionary(transaction, ArcGISInfoDic[szFileName].WebFeatureLayers);
                AddDictionaryData(ArcGISDicKey.ESRI_MAPLAYERS, jsonResult, transaction);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Removes the closed drawing's record and hides the palette once no drawing is registered.
        /// </summary>
        private void M_docReactor_OnDocumentDestroyed(string szFileName)
        {
            if (!ArcGISInfoDic.Keys.Contains(szFileName))
                return;
            ArcGISInfoDic.Remove(szFileName);
            if (ArcGISInfoDic.Keys.Count == 0)
            {
                ContentPalette.Visible = false;
            }
        }

        /// <summary>
        /// When VPORTS ends, draws the project area again and adds tile maps for viewports that did
        /// not exist before. Tile maps of visible dynamic layers are drawn right away.
        /// </summary>
        private void M_docReactor_OnCommandEnded(string szParameter)
        {

            // CompareNoCase returning 0 means the names match regardless of case. Every other
            // command is ignored.
            if (szParameter.CompareNoCase("VPORTS") == 0)
            {
                try
                {
                    using (Cad.LockDocument)
                        Cad.Editor.UpdateTiledViewportsInDatabase();
                }
                catch (Exception e)
                {
                }
                // Changing viewports needs the project area transient drawn again for the new
                // viewport set.
                if (null != ArcGISInfoDic[CadDocument.FullPath].ProjectArea)
                {
                    SetProjectArea(ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding);
                }
                // The current drawing's record is indexed directly, so this path requires the
                // drawing to be registered.
                ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.ForEach(mapLayer =>
                {
                    var IntColEnumerator = CadHelper.GetAllViewportNumber().GetEnumerator();
                    while (IntColEnumerator.MoveNext())
                    {
                        var viewportNumber = IntColEnumerator.Current;
                        // Only viewports without a tile map get one. M_Timer_Tick runs the same
                        // loop after VPORTS, and whichever runs second finds every viewport
                        // already present.
                        if (!mapLayer.TileMapDic.Keys.Contains(viewportNumber))
                        {
                            // A new tile map starts with an empty bounding box and a fresh
                            // upper-case GUID, and takes the layer's source uri and transparency.
                            mapLayer.TileMapDic.Add(viewportNumber, new TileMap
                            {
                                ViewportNumber = viewportNumber,
                                Owner = CadDocument.FullPath,
                                CurrentBounding = new BoundingBox(),
                                MapUri = mapLayer.SourceUri,
                                MapGUID = Guid.NewGuid().ToString().ToUpper(),
                                MapTransparency = mapLayer.Transparency,
                            });
                            if (mapLayer.Visible && mapLayer.Dynamic)
                            {
                                mapLayer.TileMapDic[viewportNumber]?.DrawTransientImageAsync();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs on every view change. It only records state and starts the timer, and the drawing
        /// is done later in M_Timer_Tick.
        /// </summary>
        private void M_docReactor_OnViewChanged(string szFileName)
        {
            // View changes only note the viewport and start the one-second timer, so rapid view
            // changes cause a single redraw when the timer fires.
            m_originalVpNum = Ext.CurrentViewportNumber(Cad.Editor);
            // CMDNAMES lists the commands in progress. A view change during VPORTS makes the next
            // tick add tile maps for new viewports instead of redrawing one.
            if (Cad.SysVar["CMDNAMES"].ToString().CompareNoCase("VPORTS") == 0)
            {
                IsViewportsCommand = true;
            }
            // A running timer is not restarted, so the tick comes one second after the first
            // change in a burst, not after the last one.
            if (!m_Timer.IsEnabled)
            {
                m_Timer.IsEnabled = true;
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Copies CAD layer lock changes onto the palette's web feature nodes. Only
        /// LayerTableRecord changes in a registered drawing are handled.
        /// </summary>
        private static void M_docReactor_OnDBObjectModified(object sender, ObjectEventArgs e)
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return;
            if (!(e.DBObject is LayerTableRecord))
                return;

            // Example: a change to layer ESRI_Roads_2 matches a node named Roads and a child named
            // ESRI_Roads_2, because both names are substrings of the layer name.
            string szLayerName = (e.DBObject as LayerTableRecord).Name;
            bool bIsLock = (e.DBObject as LayerTableRecord).IsLocked;
            foreach (var paletteNode in ArcGIS.UserControls.Node.GetPaletteWebFeatureNodes())
            {
                bool bFeatureNodeIsLock;
                // Palette nodes are matched by substring of the CAD layer name. A parent node
                // counts as locked only when all its children are locked; a node with no children
                // follows the changed layer.
                if (szLayerName.Contains(paletteNode.NodeName))
                {
                    bFeatureNodeIsLock = true;

                    foreach (var childNode in paletteNode.Nodes)
                    {
                        if (szLayerName.Contains(childNode.NodeName))
                        {
                            childNode.IsLocked = bIsLock;
                            // Only the first child whose name matches is updated.
                            break;
                        }
                    }
                    paletteNode.Nodes.ForEach(childNode =>
                    {
                        if (!childNode.IsLocked)
                            bFeatureNodeIsLock = false;
                    });
                    if (paletteNode.Nodes.Count == 0)
                    {
                        bFeatureNodeIsLock = bIsLock;
                    }
                    paletteNode.IsLocked = bFeatureNodeIsLock;
                }
            }

        }

        /// <summary>
        /// Adds or removes the lock-copy handler. This lets code detach it while it changes layer
        /// locks itself and attach it again afterwards, as WebFeatureLayerLockStatusControl does at
        /// its end.
        /// </summary>
        public static void RegisterDBObjectModifiedEvent(bool bRegister)
        {
            if (bRegister)
            {
                m_docReactor.OnDBObjectModified += M_docReactor_OnDBObjectModified;
                return;
            }
            m_docReactor.OnDBObjectModified -= M_docReactor_OnDBObjectModified;
        }
        /// <summary>
        /// Collects a burst of view changes into one delayed redraw.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer;
        /// <summary>
        /// Viewport number saved by the most recent OnViewChanged and redrawn by the next tick.
        /// </summary>
        private int m_originalVpNum;

        /// <summary>
        /// Set by OnViewChanged while VPORTS is running, and cleared by the tick that adds the new
        /// viewports' tile maps.
        /// </summary>
        private bool IsViewportsCommand = false;
        /// <summary>
        /// Runs one second after the timer is started. It writes viewport state into the database,
        /// then either adds tile maps for new viewports or redraws the dynamic layers of the
        /// remembered viewport, and finally stops itself.
        /// </summary>
        private void M_Timer_Tick(object sender, EventArgs e)
        {
            // A drawing without a record stops the timer and draws nothing.
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
            {
                m_Timer.Stop();
                m_Timer.IsEnabled = false;
                return;
            }
            try
            {
                using (Cad.LockDocument)
                    Cad.Editor.UpdateTiledViewportsInDatabase();
            }
            catch (Exception ex)
            {
             
            }
            // After VPORTS, tile maps are added for any new viewports; otherwise only the viewport
            // that was active when the view changed is redrawn.
            if (IsViewportsCommand)
            {
                ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.ForEach(mapLayer =>
                {
                    var IntColEnumerator = CadHelper.GetAllViewportNumber().GetEnumerator();
                    while (IntColEnumerator.MoveNext())
                    {
                        var viewportNumber = IntColEnumerator.Current;
                        if (!mapLayer.TileMapDic.Keys.Contains(viewportNumber))
                        {
                            mapLayer.TileMapDic.Add(viewportNumber, new TileMap
                            {
                                ViewportNumber = viewportNumber,
                                Owner = CadDocument.FullPath,
                                CurrentBounding = new BoundingBox(),
                                MapUri = mapLayer.SourceUri,
                                MapGUID = Guid.NewGuid().ToString().ToUpper(),
                                MapTransparency = mapLayer.Transparency,
                            });
                            if (mapLayer.Visible && mapLayer.Dynamic)
                            {
                                mapLayer.TileMapDic[viewportNumber]?.DrawTransientImageAsync();
                            }
                        }
                    }
                });
                IsViewportsCommand = false;
            }
            else
            {
                ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.ForEach(mapLayer =>
                {
                    if (mapLayer.Visible && mapLayer.Dynamic)
                    {
                        if (mapLayer.TileMapDic.Keys.Contains(m_originalVpNum))
                        {
                            mapLayer.TileMapDic[m_originalVpNum]?.DrawTransientImageAsync();
                        }
                    }
                });
            }
            // The timer fires once per burst of view changes and is restarted by the next
            // OnViewChanged.
            m_Timer.Stop();
            m_Timer.IsEnabled = false;
        }
        #endregion

        #region Dictionary Object

        /// <summary>
        /// Each Description is the key used in the named object dictionary, read with
        /// GetDescription. ESRI_ATTRIBUTES is also keyed with ToString in extension dictionaries,
        /// which gives the same text because the name and the description are equal.
        /// </summary>
        public enum ArcGISDicKey
        {
            [Description("ESRI_ATTRIBUTES")]
            ESRI_ATTRIBUTES,
            [Description("ESRI_DOMAINS")]
            ESRI_DOMAINS,
            [Description("ESRI_EXTENT")]
            ESRI_EXTENT,
            [Description("ESRI_EXTENT_VISIBLE")]
            ESRI_EXTENT_VISIBLE,
            [Description("ESRI_FEATURES")]
            ESRI_FEATURES,
            [Description("ESRI_MAPLAYERS")]
            ESRI_MAPLAYERS,
            [Description("ESRI_PRJ")]
            ESRI_PRJ,
            [Description("ESRI_WEBFEATURELAYERS")]
            ESRI_WEBFEATURELAYERS,
        }

        /// <summary>
        /// Result codes of DetectArcGISDictionary: None when every present section loaded,
        /// NoDocumentNameExists for an unregistered drawing, and an Init…Error code naming the
        /// section that threw.
        /// </summary>
        public enum DictionaryErrorCode
        {
            None,
            NoDocumentNameExists,
            NoExtentExists,
            NoDomainsExists,
            NoExtentVisibleExists,
            NoDocumentFeatureExists,
            NoMapImageryLayerExists,
            NoPRJExists,
            NoWebFeatureLayerExists,
            InitExtentError,
            InitDomainsError,
            InitExtentVisibleError,
            InitMapImageryLayerError,
            InitDocumentFeatureLayerError,
            InitPRJError,
            InitWebFeatureLayerError,
        }

        public enum TableHeaderFixed
        {
            EntityHandle,
            EntityType,
        }
        
        /// <summary>
        /// Reads the ESRI_ entries of the active drawing in a fixed order (projection, extent,
        /// extent visibility, document features, map layers, web feature layers) and rebuilds the
        /// current drawing's record and palette from them. A section runs only when
        /// GetDictionaryContentByName reports its key.
        /// </summary>
        private DictionaryErrorCode DetectArcGISDictionary()
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return DictionaryErrorCode.NoDocumentNameExists;

            using (Transaction transaction = Cad.StartTransaction)
            {
                ObjectId dwgObjId;
                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_PRJ.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        // The as cast gives null for any other object type, and the section is
                        // then skipped without an error.
                        Xrecord xRec = transaction.GetObject(dwgObjId, OpenMode.ForRead) as Xrecord;
                        if (xRec != null)
                        {
                            #region Init ESRI_PRJ
                            // ESRI_PRJ holds the projection text in its first value, and it is
                            // matched against the loaded list by exact text. When nothing matches,
                            // FirstOrDefault leaves the coordinate system null.
                            var szPRJInfo = xRec.Data.AsArray()[0].Value.ToString();
                            if (!string.IsNullOrEmpty(szPRJInfo))
                            {
                                var currentCrdn = CoordinateList.Where(crdn =>
                                crdn.Information == szPRJInfo).FirstOrDefault();
                                ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem = currentCrdn;
                            }
                            #endregion
                        }
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitPRJError;
                    }
                }

                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_EXTENT.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        Xrecord xRec = transaction.GetObject(dwgObjId, OpenMode.ForRead) as Xrecord;
                        if (xRec != null)
                        {
                            #region Init ESRI_EXTENT
                            var resultList = xRec.Data.AsArray().ToList();
                            if (resultList.Count != 0)
                            {
                                // ESRI_EXTENT is written as lower-left point, upper-right point,
                                // then projection text, so index 0 and index 1 are always the two
                                // corners.
                                Point3d pt3dLB = (Point3d)(resultList[0].Value);
                                Point3d pt3dRT = (Point3d)(resultList[1].Value);
                                // SetProjectArea also draws the area. OnDocumentBeginSave stores
                                // the coordinate system's full extent when there is no project
                                // area, so such a drawing comes back with that full extent as its
                                // project area.
                                SetProjectArea(new BoundingBox
                                {
                                    XMin = pt3dLB.X,
                                    YMin = pt3dLB.Y,
                                    XMax = pt3dRT.X,
                                    YMax = pt3dRT.Y,
                                });
                            }
                            #endregion
                        }
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitExtentError;
                    }
                }

                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_EXTENT_VISIBLE.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        Xrecord xRec = transaction.GetObject(dwgObjId, OpenMode.ForRead) as Xrecord;
                        if (xRec != null)
                        {
                            #region Init ESRI_EXTENT_VISIBLE
                            // ESRI_EXTENT_VISIBLE is written with DxfCode.Bool and read back as a
                            // number, where 1 means visible and any other value means hidden.
                            ArcGISInfoDic[CadDocument.FullPath].ExtentVisible =
                                (Convert.ToInt16(xRec.Data.AsArray()[0].Value) == 1);
                            #endregion
                        }
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitExtentVisibleError;
                    }
                }

                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_FEATURES.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        DBDictionary dictFeature = transaction.GetObject(dwgObjId,
                            OpenMode.ForRead) as DBDictionary;
                        // Each entry of ESRI_FEATURES is one document feature.
                        // ProcessFeatureContent flattens its sub-dictionary into a map, and the
                        // map is copied onto a DocumentFeatureInformation by property name.
                        foreach (var featureEntry in dictFeature)
                        {
                            DocumentFeatureInformation docFeatureInfo = new DocumentFeatureInformation();
                            var childFeatureDic = new Dictionary<string, object>();
                            ProcessFeatureContent(transaction, featureEntry.Value, ref childFeatureDic);

                            // GetProperties lists the public properties. Only properties whose
                            // name is also a key are set, so stored keys without a matching
                            // property are ignored.
                            var docFeaturePpties = docFeatureInfo.GetType().GetProperties();
                            foreach (var propty in docFeaturePpties)
                            {
                                if (childFeatureDic.Keys.Contains(propty.Name))
                                {
                                    // Bools come back from Xrecords as 16-bit integers, so they
                                    // need converting; other values are assigned as read, and a
                                    // type mismatch throws and aborts loading.
                                    if (propty.PropertyType == typeof(bool))
                                    {
                                        propty.SetValue(docFeatureInfo,
                                            (Convert.ToInt16(childFeatureDic[propty.Name]) == 1));
                                        continue;
                                    }
                                    propty.SetValue(docFeatureInfo, childFeatureDic[propty.Name]);
                                }
                            }

                            // The entry key becomes both DocFeatureName and the key in
                            // DocumentFeatureLayers. A key that is already present makes Add
                            // throw, and loading ends with InitDocumentFeatureLayerError.
                            docFeatureInfo.DocFeatureName = featureEntry.Key;
                            ArcGISInfoDic[CadDocument.FullPath].DocumentFeatureLayers.Add(featureEntry.Key, docFeatureInfo);
                        }

                        ContentPalette?.UpdateDocumentFeatureLayers(ArcGISInfoDic[CadDocument.FullPath].DocumentFeatureLayers.Values.ToList());
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitDocumentFeatureLayerError;
                    }
                }

                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_MAPLAYERS.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        // The document is locked only to write viewport state into the database,
                        // so the viewport numbers read below come from the current tiling.
                        using (Cad.LockDocument)
                        {
                            try
                            {
                                Cad.Editor.UpdateTiledViewportsInDatabase();
                            }
                            catch (Exception e)
                            {
                            }
                        }
                        Xrecord xRec = transaction.GetObject(dwgObjId, OpenMode.ForRead) as Xrecord;
                        // The first value has to be the JSON text written by AddDictionaryData for
                        // ESRI_MAPLAYERS.
                        var szMapInfo = xRec.Data.AsArray()[0].Value.ToString();
                        if (!string.IsNullOrEmpty(szMapInfo))
                        {
                            // JSON that fails to parse throws, and loading ends with
                            // InitMapImageryLayerError.
                            var jsonMapDetails = JsonConvert.DeserializeObject<JsonMapLayerSettings>(szMapInfo);
                            jsonMapDetails.MapDetails.ForEach(map =>
                            {
                                // Map layers saved without a full extent are requested from the
                                // service again on load; if the url is bad or the reply body is
                                // empty, only that layer is skipped.
                                if (map.FullExtent == null)
                                {
                                    // This is the same description request that AddMapLayer makes,
                                    // used here only to fill a missing full extent and the
                                    // identify capability.
                                    var uri = string.Format("{0}?f=json", map.SourceUri);

                                    var mapLayerInfoRequest = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
                                    try
                                    {
                                        mapLayerInfoRequest.Uri = new Uri(uri);
                                    }
                                    catch (Exception e)
                                    {
                                        // This return leaves only the ForEach lambda for this map,
                                        // so the layer gets no tile maps and is not added to the
                                        // record.
                                        return;
                                    }
                                    NetHelper.HttpResponseResult mapResultLayerInfo;
                                    NetHelper.WebRequestInvoke(mapLayerInfoRequest, out mapResultLayerInfo);
                                    // Any status other than OK leaves FullExtent null, but the
                                    // tile maps are still built and the layer is still added.
                                    if (mapResultLayerInfo.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        if (string.IsNullOrEmpty(mapResultLayerInfo.Body))
                                            return;
                                        var mapLayerInfo = JsonConvert.DeserializeObject<MapLayerInfo>(mapResultLayerInfo.Body);
                                        map.FullExtent = mapLayerInfo.FullExtent;
                                        // Identify is allowed only when the capabilities text
                                        // contains the substring "Query,Data".
                                        map.IsSupportIdentify = mapLayerInfo.Capabilities.Contains("Query,Data");
                                    }
                                }
                                // Tile maps are per viewport and are not saved, so they are
                                // rebuilt for each viewport in the drawing every time it is
                                // opened.
                                map.TileMapDic = new Dictionary<int, TileMap>();
                                // One tile map is built for every viewport reported now, and
                                // visible dynamic layers are drawn straight away.
                                var collection = CadHelper.GetAllViewportNumber().GetEnumerator();
                                while (collection.MoveNext())
                                {
                                    var vpNum = collection.Current;
                                    map.TileMapDic.Add(vpNum, new TileMap
                                    {
                                        ViewportNumber = vpNum,
                                        Owner = CadDocument.FullPath,
                                        CurrentBounding = new BoundingBox(),
                                        MapUri = map.SourceUri,
                                        MapGUID = Guid.NewGuid().ToString().ToUpper(),
                                        MapTransparency = map.Transparency,
                                    });
                                    if (map.Visible && map.Dynamic)
                                    {
                                        if (map.TileMapDic.Keys.Contains(vpNum))
                                        {
                                            map.TileMapDic[vpNum]?.DrawTransientImageAsync();
                                        }
                                    }
                                }
                                ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.Add(map);
                            }
                            );
                            ContentPalette?.UpdateWorldImageLayer(jsonMapDetails.MapDetails);
                        }
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitMapImageryLayerError;
                    }
                }

                if (CadHelper.GetDictionaryContentByName(transaction, ArcGISDicKey.ESRI_WEBFEATURELAYERS.GetDescription(), out dwgObjId))
                {
                    try
                    {
                        DBDictionary dictFeature = transaction.GetObject(dwgObjId,
                            OpenMode.ForRead) as DBDictionary;
                        // Each entry of ESRI_WEBFEATURELAYERS is one service layer and is read
                        // back the same way as document features, except for the three properties
                        // that have their own layout.
                        foreach (var featureEntry in dictFeature)
                        {
                            var wflInfo = new WebFeatureLayerInfo();
                            var childFeatureDic = new Dictionary<string, object>();
                            ProcessFeatureContent(transaction, featureEntry.Value, ref childFeatureDic);

                            var wflDrawingPpties = wflInfo.GetType().GetProperties();
                            foreach (var propty in wflDrawingPpties)
                            {
                                if (childFeatureDic.Keys.Contains(propty.Name))
                                {
                                    // Subtypes are stored as a nested dictionary, one
                                    // sub-dictionary per subtype value, and are rebuilt into
                                    // SubLayerInfo objects by matching property names.
                                    if (propty.Name == "ESRI_Subtypes")
                                    {
                                        Dictionary<string, object> subLayerDic = childFeatureDic[propty.Name] as Dictionary<string, object>;
                                        subLayerDic.Keys.ToList().ForEach(subLayer =>
                                        {
                                            var subLayerInfo = new WebFeatureLayerInfo.SubLayerInfo();
                                            var wflSubLayerPpties = subLayerInfo.GetType().GetProperties();
                                            Dictionary<string, object> childSubLayerDic = subLayerDic[subLayer] as Dictionary<string, object>;
                                            foreach (var childPropty in wflSubLayerPpties)
                                            {
                                                if (childSubLayerDic.Keys.Contains(childPropty.Name))
                                                {
                                                    childPropty.SetValue(subLayerInfo, childSubLayerDic[childPropty.Name]);
                                                }
                                            }

                                            // The keys are the renderer's unique values, which
                                            // also end the sublayer names built in
                                            // AddWebFeatureLayer.
                                            wflInfo.ESRI_Subtypes.Add(subLayer, subLayerInfo);
                                        });
                                    }
                                    else if (propty.Name == "OriginalIDs")
                                    {
                                        List<object> origIDsList = childFeatureDic[propty.Name] as List<object>;
                                        // Ids are stored flat as pairs (object id, feature id), so
                                        // the list is read two items at a time; an odd count would
                                        // index past the end and the exception is caught by the
                                        // surrounding handler.
                                        for (int i = 0; i < origIDsList.Count; i += 2)
                                        {
                                            // Example: stored values [h1, 7, h2, 9] give the pairs
                                            // {h1, 7} and {h2, 9}.
                                            wflInfo.OriginalIDs.Add(new object[] { origIDsList[i], origIDsList[i + 1] });
                                        }
                                    }
                                    else if (propty.Name == "ModifiedIDs")
                                    {
                                        // ModifiedIDs is stored as an Xrecord, so a single value
                                        // comes back as a scalar and more than one value comes
                                        // back as a list. A string value is treated as nothing
                                        // stored.
                                        if (childFeatureDic[propty.Name] == null ||
                                            childFeatureDic[propty.Name].GetType() == typeof(List<object>))
                                        {
                                            // A list keeps the stored object ids, and null means
                                            // the Xrecord was empty when it was saved.
                                            propty.SetValue(wflInfo, childFeatureDic[propty.Name]);
                                        }
                                        else if (childFeatureDic[propty.Name].GetType() == typeof(string))
                                        {
                                            propty.SetValue(wflInfo, null);
                                        }
                                    }
                                    else if (propty.PropertyType == typeof(bool))
                                    {
                                        // Booleans come back as 16-bit numbers, and 1 becomes
                                        // true.
                                        propty.SetValue(wflInfo,
                                            (Convert.ToInt16(childFeatureDic[propty.Name]) == 1));
                                        continue;
                                    }
                                    else
                                    {
                                        propty.SetValue(wflInfo, childFeatureDic[propty.Name]);
                                    }
                                }
                            }
                            // The entry key is the service layer name that
                            // SaveWebFeatureDictionary used as the dictionary key, so the record
                            // is keyed the same way as right after import.
                            ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Add(featureEntry.Key, wflInfo);
                        }
                        ContentPalette?.UpdateWebFeatureLayers(ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Values.ToList());
                    }
                    catch (Exception keyNotFoundExp)
                    {
                        return DictionaryErrorCode.InitWebFeatureLayerError;
                    }
                }
                // Loading stops at the first section that fails; the sections before it stay
                // applied but are never committed.
                transaction.Commit();
            }
            return DictionaryErrorCode.None;
        }

        /// <summary>
        /// Reads a dictionary tree recursively into nested string-keyed maps. An Xrecord with one
        /// value becomes that value, one with several values becomes a List&lt;object&gt;, and one
        /// that is empty becomes null. Any entry that fails to read is skipped.
        /// </summary>
        private void ProcessFeatureContent(Transaction trans, ObjectId objId, ref Dictionary<string, object> childDic)
        {
            var featureDic = trans.GetObject(objId, OpenMode.ForRead) as DBDictionary;
            foreach (var child in featureDic)
            {
                try
                {
                    var childData = trans.GetObject(child.Value, OpenMode.ForRead);
                    if (childData is DBDictionary)
                    {
                        var childDicInner = new Dictionary<string, object>();
                        ProcessFeatureContent(trans, child.Value, ref childDicInner);
                        // Nested dictionaries recurse into a fresh map, so the result has the same
                        // shape as the dictionary tree.
                        childDic.Add(child.Key, childDicInner);
                    }
                    else if (childData is Xrecord)
                    {
                        var xRec = childData as Xrecord;
                        var objValueList = new List<object>();
                        object objValue = null;
                        // Example: an Xrecord holding (h1, 7) gives a two-item List<object>, and
                        // one holding only the text abc gives that string itself.
                        if (xRec.Data != null && xRec.Data.AsArray().Count() > 0)
                        {
                            if (xRec.Data.AsArray().Count() == 1)
                            {
                                objValue = xRec.Data.AsArray()[0].Value;
                                childDic.Add(child.Key, objValue);
                            }
                            else
                            {
                                xRec.Data.AsArray().ToList().ForEach(tValue =>
                                {
                                    objValueList.Add(tValue.Value);
                                });
                                childDic.Add(child.Key, objValueList);
                            }
                        }                        
                        else
                        {
                            childDic.Add(child.Key, null);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Every key is written with SetAt, so calling this again replaces the previous entry.
        /// ESRI_DOMAINS is always written as an empty dictionary. When dbExternal is supplied, the
        /// data goes into that database instead of the active drawing.
        /// </summary>
        public static void AddDictionaryData(ArcGISDicKey dicKey, object objValue, Transaction TopTrans, Database dbExternal = null)
        {
            DBDictionary namedDbDic;
            // The named object dictionary is opened for write in the caller's transaction, so the
            // new objects are committed or discarded together with that transaction.
            if (dbExternal == null)
            {
                namedDbDic = TopTrans.GetObject(Cad.Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
            }
            else
            {
                namedDbDic = TopTrans.GetObject(dbExternal.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
            }
            switch (dicKey)
            {
                case ArcGISDicKey.ESRI_DOMAINS://domain信息暂时可不保存
                    {
                        // A new empty dictionary replaces any previous ESRI_DOMAINS entry,
                        // whatever objValue holds.
                        DBDictionary domainDic = new DBDictionary();
                        namedDbDic.SetAt(dicKey.GetDescription(), domainDic);

                        TopTrans.AddNewlyCreatedDBObject(domainDic, true);
                    }
                    break;
                case ArcGISDicKey.ESRI_EXTENT:
                    {
                        // The value must be a List<object> holding two Point3d corners and the
                        // projection text, in that order; a shorter list throws.
                        var extentList = objValue as List<Object>;

                        // Example: the list [(0,0,0), (100,50,0), projection text] becomes an
                        // Xrecord holding two point values followed by one text value.
                        Xrecord xRecExtent = new Xrecord();
                        using (ResultBuffer rstBufExtent = new ResultBuffer(
                                new TypedValue((int)DxfCode.XCoordinate, extentList[0]),
                                new TypedValue((int)DxfCode.XCoordinate, extentList[1]),
                                new TypedValue((int)DxfCode.Text, extentList[2])))
                        {
                            xRecExtent.Data = rstBufExtent;
                        }
                        namedDbDic.SetAt(dicKey.GetDescription(), xRecExtent);

                        TopTrans.AddNewlyCreatedDBObject(xRecExtent, true);
                    }
                    break;
                case ArcGISDicKey.ESRI_EXTENT_VISIBLE:
                    {
                        // objValue is stored as a boolean, which is how ExtentVisible is passed by
                        // both callers.
                        Xrecord xRecExtentVisible = new Xrecord();
                        using (ResultBuffer rstBufExtent = new ResultBuffer(
                                new TypedValue((int)DxfCode.Bool, objValue)))
                        {
                            xRecExtentVisible.Data = rstBufExtent;
                        }
                        namedDbDic.SetAt(dicKey.GetDescription(), xRecExtentVisible);

                        TopTrans.AddNewlyCreatedDBObject(xRecExtentVisible, true);
                    }
                    break;
                // Map layers and projection are each stored as a single text value: the map layers
                // as JSON and the projection as its definition text.
                case ArcGISDicKey.ESRI_MAPLAYERS:
                case ArcGISDicKey.ESRI_PRJ:
                    {
                        Xrecord xRecPRJ = new Xrecord();
                        using (ResultBuffer rstBufExtent = new ResultBuffer(
                                new TypedValue((int)DxfCode.Text, objValue)))
                        {
                            xRecPRJ.Data = rstBufExtent;
                        }
                        namedDbDic.SetAt(dicKey.GetDescription(), xRecPRJ);

                        TopTrans.AddNewlyCreatedDBObject(xRecPRJ, true);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the web feature layer map as ESRI_WEBFEATURELAYERS: one sub-dictionary per layer
        /// name and one entry per public property of WebFeatureLayerInfo, with their own layouts
        /// for subtypes, attributes and id lists. It returns false if any layer threw while being
        /// written, and the other layers are still written.
        /// </summary>
        public static bool SaveWebFeatureDictionary(Transaction TopTrans, Dictionary<string, WebFeatureLayerInfo> webFeatureLayers, Database dbExternal = null)
        {
            DBDictionary namedDbDic;
            if (dbExternal == null)
            {
                namedDbDic = TopTrans.GetObject(Cad.Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
            }
            else
            {
                namedDbDic = TopTrans.GetObject(dbExternal.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
            }

            bool bSaved = true;
            DBDictionary webFeaturesDic = new DBDictionary();
            // Hard ownership makes the layer records owned by this dictionary, so replacing the
            // ESRI_WEBFEATURELAYERS entry on each save drops the whole previous subtree with it.
            webFeaturesDic.TreatElementsAsHard = true;
            // SetAt replaces any entry already stored under this key, so every save rewrites the
            // web feature tree from the in-memory layers instead of merging into the old one.
            namedDbDic.SetAt(ArcGISDicKey.ESRI_WEBFEATURELAYERS.GetDescription(), webFeaturesDic);
            TopTrans.AddNewlyCreatedDBObject(webFeaturesDic, true);
            // With no layers, an empty ESRI_WEBFEATURELAYERS dictionary still replaces the old
            // one.
            if (webFeatureLayers.Count > 0)
            {
                webFeatureLayers.Keys.ToList().ForEach(webFeature =>
                {
                    try
                    {
                        var childLayerDic = new DBDictionary();
                        childLayerDic.TreatElementsAsHard = true;
                        // The layer key becomes the dictionary name that DetectArcGISDictionary
                        // uses as the WebFeatureLayers key when it loads.
                        webFeaturesDic.SetAt(webFeature, childLayerDic);
                        TopTrans.AddNewlyCreatedDBObject(childLayerDic, true);
                        var wflInfo = webFeatureLayers[webFeature];
                        var wflInfoPpty = wflInfo.GetType().GetProperties();
                        // Property names become entry keys, and DetectArcGISDictionary matches
                        // them back to properties by name.
                        foreach (var propty in wflInfoPpty)
                        {
                            Xrecord xRec = new Xrecord();
                            if (propty.Name == "ESRI_Subtypes")
                            {
                                // An empty subtype map writes no ESRI_Subtypes entry, so on load
                                // that property keeps its default value.
                                if (wflInfo.ESRI_Subtypes.Count != 0)
                                {
                                    DBDictionary subTypesDic = new DBDictionary();
                                    subTypesDic.TreatElementsAsHard = true;
                                    childLayerDic.SetAt(propty.Name, subTypesDic);
                                    TopTrans.AddNewlyCreatedDBObject(subTypesDic, true);
                                    wflInfo.ESRI_Subtypes.Keys.ToList().ForEach(subLayer =>
                                    {
                                        DBDictionary subDbDictionary = new DBDictionary();
                                        subTypesDic.SetAt(subLayer, subDbDictionary);
                                        TopTrans.AddNewlyCreatedDBObject(subDbDictionary, true);

                                        var subLayerInfo = wflInfo.ESRI_Subtypes[subLayer];
                                        foreach (var childPropty in subLayerInfo.GetType().GetProperties())
                                        {
                                            // A sublayer's attributes are written as a nested
                                            // dictionary tree. Its other properties go through
                                            // ProcessPropertyData like those of the main layer.
                                            if (childPropty.Name == "ESRI_ATTRIBUTES")
                                            {
                                                DBDictionary attrDbDictionary = new DBDictionary();
                                                attrDbDictionary.TreatElementsAsHard = true;
                                                subDbDictionary.SetAt(ArcGISDicKey.ESRI_ATTRIBUTES.GetDescription(), attrDbDictionary);
                                                TopTrans.AddNewlyCreatedDBObject(attrDbDictionary, true);

                                                ProcessSubDicData(TopTrans, subLayerInfo.ESRI_ATTRIBUTES, ref attrDbDictionary);
                                            }
                                            else
                                            {
                                                ProcessPropertyData(childPropty, subLayerInfo, out xRec);
                                                subDbDictionary.SetAt(childPropty.Name, xRec);
                                                TopTrans.AddNewlyCreatedDBObject(xRec, true);
                                            }
                                        }
                                    });
                                }
                            }
                            else if (propty.Name == "OriginalIDs")
                            {
                                using (ResultBuffer rstBuff = new ResultBuffer())
                                {
                                    wflInfo.OriginalIDs.ForEach(data =>
                                    {
                                        // Each pair is written as a soft pointer followed by an
                                        // Int32, which is the flat layout DetectArcGISDictionary
                                        // reads back in steps of two.
                                        rstBuff.Add(new TypedValue((int)DxfCode.SoftPointerId, data[0]));
                                        rstBuff.Add(new TypedValue((int)DxfCode.Int32, data[1]));
                                    });
                                    xRec.Data = rstBuff;
                                    childLayerDic.SetAt(propty.Name, xRec);
                                    TopTrans.AddNewlyCreatedDBObject(xRec, true);
                                }
                            }
                            else if (propty.Name == "ESRI_ATTRIBUTES")
                            {
                                DBDictionary attrDbDictionary = new DBDictionary();
                                attrDbDictionary.TreatElementsAsHard = true;
                                childLayerDic.SetAt(ArcGISDicKey.ESRI_ATTRIBUTES.GetDescription(), attrDbDictionary);
                                TopTrans.AddNewlyCreatedDBObject(attrDbDictionary, true);

                                ProcessSubDicData(TopTrans, wflInfo.ESRI_ATTRIBUTES, ref attrDbDictionary);

                            }
                            else if (propty.Name == "ModifiedIDs")
                            {
                                using (ResultBuffer rstBuff = new ResultBuffer())
                                {
                                    // ModifiedIDs may be null, and only ObjectId items are
                                    // written, so any other value is dropped.
                                    wflInfo.ModifiedIDs?.ForEach(data =>
                                    {
                                        if (data is ObjectId)
                                            rstBuff.Add(new TypedValue((int)DxfCode.SoftPointerId, data));
                                    });
                                    // An empty buffer gives an Xrecord with no values, which
                                    // ProcessFeatureContent reads back as null.
                                    xRec.Data = rstBuff;
                                    childLayerDic.SetAt(propty.Name, xRec);
                                    TopTrans.AddNewlyCreatedDBObject(xRec, true);
                                }
                            }
                            else
                            {
                                ProcessPropertyData(propty, wflInfo, out xRec);
                                childLayerDic.SetAt(propty.Name, xRec);
                                TopTrans.AddNewlyCreatedDBObject(xRec, true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        bSaved = false;
                    }
                });
            }
            return bSaved;
        }

        /// <summary>
        /// Turns one property value into an Xrecord with a single value whose group code depends on
        /// the runtime type: string, int, bool or ObjectId. Any other type, such as double or a
        /// collection, leaves the Xrecord empty, so it loads back as null.
        /// </summary>
        private static void ProcessPropertyData(PropertyInfo propty, object obj, out Xrecord xRec)
        {
            xRec = new Xrecord();
            // A null property value gives an Xrecord with no data, which is read back as null on
            // load.
            var dataType = propty.GetValue(obj)?.GetType();
            if (dataType == null)
                return;
            if (dataType == typeof(string))
            {
                // FeatureQuery is stored with the layer-name group code instead of plain text, so
                // on load it can be told apart from other strings.
                if (propty.Name == "FeatureQuery")
                {
                    using (ResultBuffer rstBuff = new ResultBuffer(
                        new TypedValue((int)DxfCode.LayerName, propty.GetValue(obj))))
                    {
                        xRec.Data = rstBuff;
                    }
                }
                else
                {
                    using (ResultBuffer rstBuff = new ResultBuffer(
                    new TypedValue((int)DxfCode.Text, propty.GetValue(obj))))
                    {
                        xRec.Data = rstBuff;
                    }
                }
            }
            else if (dataType == typeof(int))
            {
                using (ResultBuffer rstBuff = new ResultBuffer(
                    new TypedValue((int)DxfCode.Int32, propty.GetValue(obj))))
                {
                    xRec.Data = rstBuff;
                }
            }
            else if (dataType == typeof(bool))
            {
                using (ResultBuffer rstBuff = new ResultBuffer(
                    new TypedValue((int)DxfCode.Bool, propty.GetValue(obj))))
                {
                    xRec.Data = rstBuff;
                }
            }
            else if (dataType == typeof(ObjectId))
            {
                using (ResultBuffer rstBuff = new ResultBuffer(
                    new TypedValue((int)DxfCode.SoftPointerId, propty.GetValue(obj))))
                {
                    xRec.Data = rstBuff;
                }
            }
        }

        /// <summary>
        /// Writes a nested attribute map into dbDic. Nested maps become hard-owned
        /// sub-dictionaries, handled recursively, and every other value becomes an Xrecord with a
        /// single value.
        /// </summary>
        private static void ProcessSubDicData(Transaction trans,
            Dictionary<string, object> dic, ref DBDictionary dbDic)
        {
            foreach (var attrKey in dic.Keys.ToList())
            {
                if (dic[attrKey] is Dictionary<string, object>)
                {
                    DBDictionary childDic = new DBDictionary();
                    childDic.TreatElementsAsHard = true;
                    dbDic.SetAt(attrKey, childDic);
                    trans.AddNewlyCreatedDBObject(childDic, true);
                    ProcessSubDicData(trans, dic[attrKey] as Dictionary<string, object>, ref childDic);
                }
                else
                {
                    // A value of any other type, such as double, leaves Data unset, so the
                    // attribute loads back as null.
                    Xrecord xRec = new Xrecord();
                    if (dic[attrKey] == null)
                    {
                        // A null attribute is stored as an empty TypedValue so that the key still
                        // exists on load.
                        xRec.Data = new ResultBuffer(new TypedValue());
                    }
                    else if (dic[attrKey] is string)
                    {
                        xRec.Data = new ResultBuffer(
                            new TypedValue((int)DxfCode.Text, dic[attrKey]));
                    }
                    else if (dic[attrKey] is bool)
                    {
                        xRec.Data = new ResultBuffer(
                            new TypedValue((int)DxfCode.Bool, dic[attrKey]));
                    }
                    else if (dic[attrKey] is int)
                    {
                        xRec.Data = new ResultBuffer(
                            new TypedValue((int)DxfCode.Int32, dic[attrKey]));
                    }
                    else if (dic[attrKey] is ObjectId)
                    {
                        xRec.Data = new ResultBuffer(
                            new TypedValue((int)DxfCode.SoftPointerId, dic[attrKey]));
                    }
                    // SetAt replaces any earlier entry with the same key in this dictionary.
                    dbDic.SetAt(attrKey, xRec);
                    trans.AddNewlyCreatedDBObject(xRec, true);
                }
            }
        }
        #endregion

        #region Public Method
        private static void InitProjectAreaAndView(BoundingBox bBox)
        {
            // Zooming and setting the default project area happen only for the first GIS data
            // added to the drawing; an existing project area is never replaced.
            if (ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.Count == 0 &&
                        ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Count == 0)
            {
                CadHelper.ZoomToView(bBox);
                if (ArcGISInfoDic[CadDocument.FullPath].ProjectArea == null)
                {
                    SetProjectArea(bBox);
                }
            }
        }
        /// <summary>
        /// Adds a map image service to the current drawing. It sets WKID 3857 if no system is set,
        /// zooms and sets the project area for the first GIS data, reads the service description,
        /// converts it with ToJsonMapImageDetail, adds it to the record and draws its tiles in
        /// every viewport.
        /// </summary>
        public static void AddMapLayer(string szMapUri, string szAboutMapUrl = "")
        {
            try
            {
                using (Cad.LockDocument)
                    Cad.Editor.UpdateTiledViewportsInDatabase();
            }
            catch (Exception e)
            {
             
            }
            // A drawing with no coordinate system defaults to WKID 3857 when its first map layer
            // is added.
            if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
            {
                ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem =
                    ProjectedCoordinate.Find(crdn => { return crdn.WKID == 3857; });
            }
            // This runs before the new layer is added, so for the first layer both layer counts
            // are still zero.
            InitProjectAreaAndView(ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.XYExtent);

            // Example: a uri ending in /MapServer is requested as /MapServer?f=json.
            var uri = string.Format("{0}?f=json", szMapUri);

            var mapLayerInfoRequest = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
            try
            {
                // An invalid uri ends the method silently, after the view and the project area may
                // already have changed.
                mapLayerInfoRequest.Uri = new Uri(uri);
            }
            catch (Exception e)
            {
                return;
            }
            NetHelper.HttpResponseResult mapResultLayerInfo;
            NetHelper.WebRequestInvoke(mapLayerInfoRequest, out mapResultLayerInfo);
            if (mapResultLayerInfo.StatusCode != System.Net.HttpStatusCode.OK)
            {
                CadConsole.WriteLine(L("Request map image failed!") + "\n");
                return;
            }

            // The response body is read as the service description, and the new layer records the
            // current drawing's path as its owner.
            var mapLayerInfo = JsonConvert.DeserializeObject<MapLayerInfo>(mapResultLayerInfo.Body);
            var mapDetail = mapLayerInfo.ToJsonMapImageDetail(szMapUri, szAboutMapUrl, CadDocument.FullPath);

 
            ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.Add(mapDetail);
            // Only the newly added layer's tiles are drawn, found by matching its source uri;
            // layers already present are left as they are.
            ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.ForEach(mapLayer =>
            {
                if (mapLayer.SourceUri == szMapUri)
                {
                    var collection = CadHelper.GetAllViewportNumber().GetEnumerator();
                    while (collection.MoveNext())
                    {
                        var vpNum = collection.Current;
                        if (mapLayer.TileMapDic.Keys.Contains(vpNum))
                        {
                            mapLayer.TileMapDic[vpNum]?.DrawTransientImageAsync();
                        }
                    }
                }
            });
            // The palette is given only the new layer.
            ContentPalette?.UpdateWorldImageLayer(new List<JsonMapImageDetail> { mapDetail });
            CadConsole.WriteLine(String.Format(L("Add {0} map successed!") + "\n", mapDetail.Name));
        }

      

        /// <summary>
        /// Sends an identify request for a dragged rectangle to a map service and shows the
        /// results, grouped by layer, in a dialog. The current viewport's tile bounds, or the
        /// layer's full extent when that viewport has no tile map, are sent as the map extent.
        /// </summary>
        public static void IdentifyMapLayer(
            JsonMapImageDetail jsonMapDetail)
        {
            int vpNum = Ext.CurrentViewportNumber(Cad.Editor);
            BoundingBox vpBounding = jsonMapDetail.TileMapDic.Keys.Contains(vpNum) ?
                jsonMapDetail.TileMapDic[vpNum].CurrentBounding : jsonMapDetail.FullExtent;
            // Items 0 and 1 are the image width and height in pixels for that extent, and they are
            // sent together with the screen DPI.
            int[] imgPixelProp = CadHelper.GetImgPropFromBounding(vpBounding);
            // Identify needs a visible layer whose viewport image has a non-zero pixel width and
            // height; otherwise the request could not be scaled.
            if (!jsonMapDetail.Visible || imgPixelProp[0] == 0 || imgPixelProp[1] == 0)
            {
                CadConsole.WriteLine(L("Identify not supported when map layer is invisible...") + "\n");
                return;
            }

            JigHelper.RectangleJig rectJig = new JigHelper.RectangleJig();
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return;
            rectJig.SetCount(1);
            if (Cad.Editor.Drag(rectJig).Status != PromptStatus.OK)
                return;

            Polyline rect = rectJig.Entity as Polyline;
            var arrX = new double[]
            {
                rect.GetPoint2dAt(0).X, rect.GetPoint2dAt(1).X, rect.GetPoint2dAt(2).X, rect.GetPoint2dAt(3).X
            };
            var arrY = new double[]
            {
                rect.GetPoint2dAt(0).Y, rect.GetPoint2dAt(1).Y, rect.GetPoint2dAt(2).Y, rect.GetPoint2dAt(3).Y
            };
            BoundingBox bBox = new BoundingBox()
            {
                XMin = arrX.Min(),
                YMin = arrY.Min(),
                XMax = arrX.Max(),
                YMax = arrY.Max()
            };

            rect.Dispose();
            rectJig.Entity.Dispose();

            // A Graphics object for the screen, created from a null window handle, supplies the
            // horizontal DPI and is disposed once the url has been built.
            var dpi = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            // The drawing's system is sent as the spatial reference. When it gives an empty
            // string, WKID 3857 is used instead.
            string szCoordinate = CoordinateHelper.GetJsonCoordinate(
                ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem, true);
            if (string.IsNullOrEmpty(szCoordinate))
            {
               szCoordinate = CoordinateHelper.GetJsonCoordinate(ProjectedCoordinate.Find(coord =>
                {
                    return coord.WKID == 3857;
                }), true);
            }
            #region ArcGIS--Identify Specification
            // The argument order has to match what the kRequestMapIdentify url builder expects.
            var requestUri = NetHelper.RequestDict[NetHelper.RequestType.kRequestMapIdentify](new string[]
            {
                jsonMapDetail.SourceUri??"", QueryFeatureLayerEntity.eGeometryType.esriGeometryEnvelope.ToString(),
                string.Format("{0},{1},{2},{3}", bBox.XMin,bBox.YMin,bBox.XMax,bBox.YMax), "10",
                string.Format("{0},{1},{2},{3}", vpBounding.XMin,vpBounding.YMin,vpBounding.XMax,vpBounding.YMax),
                string.Format("{0},{1},{2}",imgPixelProp[0], imgPixelProp[1],dpi.DpiX),
                "false","all",szCoordinate,"json"
            });
            dpi.Dispose();
            #endregion
            NetHelper.HttpRequestParameters mapIdentify = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
            try
            {
                mapIdentify.Uri = requestUri;
            }
            catch (Exception e)
            {
                return;
            }
            NetHelper.HttpResponseResult identifyResult;
            NetHelper.WebRequestInvoke(mapIdentify, out identifyResult);
            // A failed request ends the method without a message.
            if (identifyResult.StatusCode != System.Net.HttpStatusCode.OK)
                return;
            var identityMapLayer = JsonConvert.DeserializeObject<IdentityMapLayerResults>(identifyResult.Body);

            Dictionary<string, List<object>> resultsDic = new Dictionary<string, List<object>>();
            identityMapLayer.Results.ForEach(details =>
            {
                // Each result's attributes become an ExpandoObject, so the dialog can read them as
                // named dynamic members.
                dynamic currentExpandoObject = new ExpandoObject();
                var detailAttributes = details.Attributes as JObject;
                // A result whose attributes are not a JSON object is skipped.
                if (detailAttributes == null)
                    return;
                foreach (var attribute in detailAttributes)
                {
                    ((IDictionary<String, object>)currentExpandoObject).Add(attribute.Key, attribute.Value?.Value<object>());
                }
                // Results are grouped by layer name, so each layer's features are listed together
                // in the dialog.
                if (!resultsDic.Keys.Contains(details.LayerName))
                {
                    resultsDic.Add(details.LayerName, new List<object>());
                    resultsDic[details.LayerName].Add(currentExpandoObject);
                    return;
                }
                resultsDic[details.LayerName].Add(currentExpandoObject);
            });

            // When no result has attributes, no dialog is shown.
            if (resultsDic.Keys.Count == 0)
                return;

            var identifyMapLayerForm = new Forms.IdentifyMapLayer(jsonMapDetail.Name, resultsDic)
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(identifyMapLayerForm);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            identifyMapLayerForm.ShowDialog();
        }

        /// <summary>
        /// Imports every layer of a feature service. It reads the service description and retries
        /// with a token on token errors. For each layer it reads the drawing info, queries the
        /// features, creates locked CAD layers from the renderer, draws each feature as polylines
        /// in model space with attributes in extension dictionaries, and builds a
        /// WebFeatureLayerInfo. With dbExternal it writes to that database, queries every feature
        /// in xmlCrdn, prints nothing, and returns the records through webFeatureLayers.
        /// </summary>
        public static void AddWebFeatureLayer(string szFeatureUri,
            Transaction TopTrans, ref Dictionary<string, WebFeatureLayerInfo> webFeatureLayers,
            bool bRequestToken = false, Database dbExternal = null, XmlCoordinateSystem xmlCrdn = null)
        {
            // Undo recording is turned off while features are imported, so the import cannot be
            // undone piece by piece. It is turned on again however the method ends.
            Cad.Database.DisableUndoRecording(true);
            try
            {
                NetHelper.HttpRequestParameters featureLayersRequest =
                    new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
                // The first attempt uses the url without a token. The retries below pass true so
                // that the stored access token is added.
                if (bRequestToken)
                {
                    featureLayersRequest.Uri = NetHelper.RequestDict[NetHelper.RequestType.kRequestWebFeatureWithToken](new string[]
                    {
                        szFeatureUri, localSetting.AuthorizeInfo.AccessToken
                    });
                }
                else
                {
                    featureLayersRequest.Uri = NetHelper.RequestDict[NetHelper.RequestType.kRequestWebFeature](new string[]
                    {
                        szFeatureUri
                    });
                }

                NetHelper.HttpResponseResult httpRslt;
                NetHelper.WebRequestInvoke(featureLayersRequest, out httpRslt);
                if (httpRslt.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    if (dbExternal == null)
                    {
                        CadConsole.WriteLine(L("Request web feature failed, please retry later.") + "\n");
                    }
                    return;
                }
                #region Response Error Process
                BoundingBox geoExtent;
                // The body is read as an error object first. When it has no error details, the
                // same body is read again below as the service description.
                var requestError = JsonConvert.DeserializeObject<NetHelper.AuthorizeError>(httpRslt.Body);
                // Errors 498 and 499 are both followed by one retry with a token, after the token is
                // refreshed or the user logs in. A cancelled login or a failed refresh ends the
                // import.
                if (requestError.ErrorDetails!=null)
                {
                    switch (requestError.ErrorDetails.Code)
                    {
                        case 498://token过期
                            // A refresh is tried while the refresh token is still valid, which is
                            // RequestTime plus RefreshTokenExpiresIn seconds; otherwise the login
                            // dialog is shown. Example: a token issued at 10:00 with 3600 seconds
                            // can be refreshed until 11:00.
                            var requestTime = Convert.ToDateTime(localSetting.AuthorizeInfo.RequestTime);
                            //此处多算或少算一部分请求耗时
                            if ((requestTime.AddSeconds(localSetting.AuthorizeInfo.RefreshTokenExpiresIn)) > System.DateTime.Now)
                            {
                                if (!RefreshToken())
                                    return;
                            }
                            else
                            {
                                var loginView = new Login
                                {
                                    ShowInTaskbar = false,
                                };
                                System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                                    new System.Windows.Interop.WindowInteropHelper(loginView);
                                windowInteropHelper.Owner = Application.MainWindow.Handle;
                                if (loginView.ShowDialog() != true)
                                    return;
                            }
                     
                            // The nested call performs the whole import with a token, so this call
                            // returns without doing anything more.
                            AddWebFeatureLayer(szFeatureUri, TopTrans,
                            ref webFeatureLayers, true, dbExternal, xmlCrdn);
                            return;
                        case 499://token不存在
                            // The login dialog appears only when no complete token pair is stored.
                            // Otherwise the retry simply adds the stored access token.
                            if (localSetting.AuthorizeInfo == null ||
                                string.IsNullOrEmpty(localSetting.AuthorizeInfo.AccessToken) ||
                                string.IsNullOrEmpty(localSetting.AuthorizeInfo.RefreshToken))
                            {
                                //没有登录账号
                       
                                var loginView = new Login
                                {
                                    ShowInTaskbar = false,
                                };
                                System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                                    new System.Windows.Interop.WindowInteropHelper(loginView);
                                windowInteropHelper.Owner = Application.MainWindow.Handle;
                                if (loginView.ShowDialog() != true)
                                    return;
                            }
                            AddWebFeatureLayer(szFeatureUri, TopTrans,
                            ref webFeatureLayers, true, dbExternal, xmlCrdn);
                            return;
                        default:
                            break;
                    }
                }
                #endregion

                // A service with no layers ends the import without a message.
                var resultLayerInfo = JsonConvert.DeserializeObject<FeatureLayerLayerInfo>(httpRslt.Body);
                if (resultLayerInfo == null || resultLayerInfo.LayerList == null || resultLayerInfo.LayerList.Count == 0)
                {
                    return;
                }

                if (dbExternal == null)
                {
                    // A drawing without a system takes the projected system whose WKID is the
                    // service's latest WKID.
                    if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem == null)
                    {
                        ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem =
                            ProjectedCoordinate.Find(crdn => { return crdn.WKID == resultLayerInfo.SpatialReference.LatestWkid; });
                    }
                    // When the WKIDs match, the service's feature extent is used directly for the
                    // first zoom and the first project area.
                    if (ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.WKID ==
                        resultLayerInfo.SpatialReference.LatestWkid)
                    {
                        geoExtent = new BoundingBox
                        {
                            XMin = resultLayerInfo.FeatureFullExtent.XMin,
                            YMin = resultLayerInfo.FeatureFullExtent.YMin,
                            XMax = resultLayerInfo.FeatureFullExtent.XMax,
                            YMax = resultLayerInfo.FeatureFullExtent.YMax
                        };
                    }
                    else
                    {
                        // When the service spatial reference differs from the drawing, the service
                        // extent cannot be used as-is, so the project area, or failing that the
                        // coordinate system extent, is used instead.
                        geoExtent = ArcGISInfoDic[CadDocument.FullPath].ProjectArea == null ?
                            ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem.XYExtent :
                            ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding;
                    }
                    InitProjectAreaAndView(geoExtent);
                }

                foreach (FeatureLayerLayerInfo.Layer layer in resultLayerInfo.LayerList)
                {
                    // Example: service layer Roads gives CAD layer ESRI_Roads.
                    string szMainLayerName = string.Format("ESRI_{0}", layer.Name);
                    // Layers already present in the current drawing are skipped, so adding the same
                    // service twice does not duplicate them. Exports to an external database always
                    // fetch every layer.
                    if (dbExternal != null || !ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.Contains(layer.Name))
                    {
                        featureLayersRequest = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
                        if (bRequestToken)
                            featureLayersRequest.Uri = NetHelper.RequestDict[NetHelper.RequestType.kQueryLayerByIdWithToken](new string[]
                            {
                        szFeatureUri, layer.Id.ToString(), localSetting.AuthorizeInfo.AccessToken
                            });
                        else
                            featureLayersRequest.Uri = NetHelper.RequestDict[NetHelper.RequestType.kQueryLayerById](new string[]
                            {
                        szFeatureUri, layer.Id.ToString()
                            });

                        NetHelper.WebRequestInvoke(featureLayersRequest, out httpRslt);
                        if (httpRslt.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            if (dbExternal == null)
                            {
                                CadConsole.WriteLine(L("Request web feature failed, please retry later.") + "\n");
                            }
                            return;
                        }
                        // A layer description without extent, drawing info or geometry type ends
                        // the whole import, including all layers after it.
                        var resultDrawingInfo = JsonConvert.DeserializeObject<FeatureLayerDrawingInfo>(httpRslt.Body);
                        if (resultDrawingInfo.Extent == null || resultDrawingInfo.DrawingInfo == null ||
                            resultDrawingInfo.GeometryType == null)
                        {
                            if (dbExternal == null)
                            {
                                CadConsole.WriteLine(L("Request web feature failed, please retry later.") + "\n");
                            }
                            return;
                        }

                        #region WebFeature..../Layer/query--Geometry

                        string szForm = "";
                        // Example: service uri …/FeatureServer with layer id 2 gives
                        // …/FeatureServer/2/query.
                        string queryTargetUrl = string.Format("{0}/{1}/query", szFeatureUri, layer.Id);
                        QueryFeatureLayerEntity queryParam = new QueryFeatureLayerEntity();
                        queryParam.F = "json";
                        // For the current drawing, the query envelope is the project area if one
                        // is set, otherwise the layer's own extent, written as
                        // xmin,ymin,xmax,ymax.
                        if (dbExternal == null)
                        {
                            if (ArcGISInfoDic[CadDocument.FullPath].ProjectArea != null)
                            {
                                queryParam.Geometry = string.Format("{0},{1},{2},{3}",
                                ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding.XMin,
                                ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding.YMin,
                                ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding.XMax,
                                ArcGISInfoDic[CadDocument.FullPath].ProjectArea.Bounding.YMax);
                            }
                            else
                            {
                                queryParam.Geometry = string.Format("{0},{1},{2},{3}",
                                resultDrawingInfo.Extent.XMin, resultDrawingInfo.Extent.YMin,
                                resultDrawingInfo.Extent.XMax, resultDrawingInfo.Extent.YMax);
                            }
                        }
                        else
                        {
                            // An empty geometry for external exports means the query is not limited to
                            // an envelope, so every feature is exported.
                            queryParam.Geometry = "";
                        }

                        queryParam.GeometryType = QueryFeatureLayerEntity.eGeometryType.esriGeometryEnvelope.ToString();
                        // Input and output spatial references are the same system, so geometry
                        // comes back in the units of the envelope that was sent.
                        XmlCoordinateSystem currentCrdn = dbExternal == null ? 
                            ArcGISInfoDic[CadDocument.FullPath].CoordinateSystem : xmlCrdn;
                        queryParam.InSR = CoordinateHelper.GetJsonCoordinate(currentCrdn, true);
                        queryParam.OutFields = "*";
                        queryParam.OutSR = CoordinateHelper.GetJsonCoordinate(currentCrdn, true);
                        queryParam.ReturnGeometry = true;
                        queryParam.ReturnTrueCurves = true;
                        queryParam.ReturnZ = true;
                        // The where clause 1=1 matches every feature. It is URL-encoded because it
                        // goes into a form body.
                        queryParam.Where = HttpUtility.UrlEncode("1=1");
                        if (bRequestToken)
                        {
                            queryParam.Token = localSetting.AuthorizeInfo.AccessToken;
                        }

                        var valuesPros = queryParam.GetType().GetProperties();
                        foreach (var pro in valuesPros)
                        {
                            // Only properties that are not null are sent. Names are lower-cased into
                            // form fields, for example "&f=json&outfields=*".
                            if (pro.GetValue(queryParam, null) != null)
                                szForm += string.Format("&{0}={1}",
                                    pro.Name.ToLower(), pro.GetValue(queryParam, null));
                        }

                        // The query is sent as a form-encoded POST to the layer's query endpoint.
                        featureLayersRequest = new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.POST);
                        featureLayersRequest.Uri = new Uri(queryTargetUrl);
                        featureLayersRequest.Body = szForm;
                        featureLayersRequest.Accept = "json";
                        featureLayersRequest.ContentType = "application/x-www-form-urlencoded";
                        NetHelper.WebRequestInvoke(featureLayersRequest, out httpRslt);
                        if (httpRslt.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            return;
                        }
                        var resultEntity = JsonConvert.DeserializeObject<FeatureLayerEntity>(httpRslt.Body);
                        if (resultEntity == null || resultEntity.Features == null)
                        {
                            if (dbExternal == null)
                            {
                                CadConsole.WriteLine(L("Request web feature failed, please retry later.") + "\n");
                            }
                            return;
                        }

                        // An empty result ends the import of this layer and of all layers after
                        // it.
                        if (resultEntity.Features.Count == 0)
                        {
                            if (dbExternal == null)
                            {
                                CadConsole.WriteLine(L("No features found within the project area. Try expanding your project area.") + "\n");
                            }
                            return;
                        }
                        #endregion

                        BlockTableRecord blkTblRec = null;
                        // Set for a uniqueValue renderer. Features are then placed on sublayers
                        // chosen by their renderer field value.
                        bool isMultiLayer = false;
                        WebFeatureLayerInfo wflInfo = new WebFeatureLayerInfo();
                        DBDictionary namedDbDic;
                        if (dbExternal == null)
                        {
                            namedDbDic = TopTrans.GetObject(Cad.Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                        }
                        else
                        {
                            namedDbDic = TopTrans.GetObject(dbExternal.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                        }

                        LayerTable layerTbl;
                        if (dbExternal == null)
                        {
                            layerTbl = TopTrans.GetObject(Cad.Database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        }
                        else 
                        {
                            layerTbl = TopTrans.GetObject(dbExternal.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        }
                        LayerTableRecord mainLayerTblRec;
                        // An existing layer is reused and locked again rather than recreated, so
                        // imported entities are kept locked.
                        if (!layerTbl.Has(szMainLayerName))
                        {
                            mainLayerTblRec = new LayerTableRecord
                            {
                                Name = szMainLayerName
                            };
                            // A simple renderer gives the layer the red, green and blue items of
                            // its symbol colour. Any other renderer starts the layer white.
                            if (resultDrawingInfo.DrawingInfo.Renderer.Type.ToLower() == FeatureLayerDrawingInfo.Renderer.RenderLayerType.simple.ToString().ToLower())
                            {

                                mainLayerTblRec.Color = Color.FromRgb(Convert.ToByte(resultDrawingInfo.DrawingInfo.Renderer.SimpleSymbol.Color[0])
                                    , Convert.ToByte(resultDrawingInfo.DrawingInfo.Renderer.SimpleSymbol.Color[1])
                                    , Convert.ToByte(resultDrawingInfo.DrawingInfo.Renderer.SimpleSymbol.Color[2]));
                            }
                            else
                            {
                                mainLayerTblRec.Color = Color.FromRgb(Convert.ToByte(255)
                                                                    , Convert.ToByte(255)
                                                                    , Convert.ToByte(255));
                            }
                            mainLayerTblRec.LineWeight = LineWeight.ByLineWeightDefault;
                            mainLayerTblRec.IsLocked = true;//按层锁定
                            layerTbl.Add(mainLayerTblRec);
                            TopTrans.AddNewlyCreatedDBObject(mainLayerTblRec, true);
                        }
                        else
                        {
                            mainLayerTblRec = TopTrans.GetObject(layerTbl[szMainLayerName], OpenMode.ForWrite) as LayerTableRecord;
                            mainLayerTblRec.IsLocked = true;//按层锁定
                        }
                        // BlockName and CadLayerName link the record to the main CAD layer by name
                        // and by object id.
                        wflInfo.BlockName = szMainLayerName;
                        wflInfo.CadLayerName = mainLayerTblRec.ObjectId;
                        // Remove(Length - 2) in Entry_CoordinateTransform relies on this exact
                        // two-character suffix being appended here.
                        wflInfo.ConnectionURL = string.Format("{0}/0", szFeatureUri);
                        // Every field name gets an empty attribute slot. The first field of type
                        // esriFieldTypeOID names the feature id field used in OriginalIDs.
                        resultEntity.Fields.ForEach(field =>
                        {
                            wflInfo.ESRI_ATTRIBUTES.Add(field.Name, "");
                            if (string.IsNullOrEmpty(wflInfo.OID) && field.Type.EqualNoCase("esriFieldTypeOID"))
                            {
                                wflInfo.OID = field.Name;
                            }
                        });
                        // ServiceFullName is what RemoveWebFeature uses to find the dictionary
                        // entry and the layer names.
                        wflInfo.ServiceFullName = layer.Name;
                        wflInfo.QueryOnly = true;
                        var subLayerName = resultDrawingInfo.DrawingInfo.Renderer.Field1;
                        wflInfo.SubtypeField = string.IsNullOrEmpty(subLayerName) ? "" : subLayerName;
                        wflInfo.SourceDrawingInfo = JsonConvert.SerializeObject(resultDrawingInfo.DrawingInfo);
                        wflInfo.SourceTypes = JsonConvert.SerializeObject(resultDrawingInfo.Types);
                        // The geometry type text has to parse as an eGeometryType name. An unknown
                        // name throws out of the import, and undo recording is still turned back
                        // on by the finally block.
                        wflInfo.FeatureType = ((QueryFeatureLayerEntity.eGeometryType)System.Enum.Parse(typeof(QueryFeatureLayerEntity.eGeometryType), resultDrawingInfo.GeometryType)).GetDescription();
                        wflInfo.HasM = resultDrawingInfo.HasM;
                        wflInfo.HasZ = resultDrawingInfo.HasZ;
                        wflInfo.HasCurves = false;
                        wflInfo.DEFINITIONEXPRESSION = "";
                        wflInfo.Capabilities = 0;
                        wflInfo.PortalItemId = "";
                        wflInfo.PortalURL = "";
                        wflInfo.ServiceCapabilities = 0;
                        wflInfo.ModifiedIDs = null;
                        // A uniqueValue renderer gives one sublayer per unique value, coloured
                        // with that value's symbol, and records it under ESRI_Subtypes keyed by
                        // the value.
                        if (resultDrawingInfo.DrawingInfo.Renderer.Type.ToLower() == FeatureLayerDrawingInfo.Renderer.RenderLayerType.uniqueValue.ToString().ToLower())
                        {
                            isMultiLayer = true;
                            resultDrawingInfo.DrawingInfo.Renderer.UniqueValueInfosList.ForEach(cadSubLayer =>
                            {
                                LayerTableRecord subLayerTblRec;
                                var cadSubLayerName = string.Format("{0}_{1}",
                                    mainLayerTblRec.Name, cadSubLayer.Value);
                                // The sublayer name is the main layer name plus the renderer's unique
                                // value, for example "ESRI_Roads_2". Feature entities look for the
                                // same name when they choose their layer.
                                if (!layerTbl.Has(layerTbl[cadSubLayerName]))
                                {
                                    subLayerTblRec = new LayerTableRecord
                                    {
                                        Name = cadSubLayerName,
                                        Color = Color.FromRgb(Convert.ToByte(cadSubLayer.Symbol.Color[0])
                                        , Convert.ToByte(cadSubLayer.Symbol.Color[1])
                                        , Convert.ToByte(cadSubLayer.Symbol.Color[2])),
                                        LineWeight = LineWeight.ByLineWeightDefault,
                                        IsLocked = true//按层锁定
                                    };
                                    layerTbl.Add(subLayerTblRec);
                                    TopTrans.AddNewlyCreatedDBObject(subLayerTblRec, true);
                                }
                                else
                                {
                                    subLayerTblRec = TopTrans.GetObject(layerTbl[cadSubLayerName], OpenMode.ForWrite) as LayerTableRecord;
                                    subLayerTblRec.IsLocked = true;//按层锁定
                                }
                                // Every sublayer record refers to the same attribute dictionary
                                // object as the main record.
                                wflInfo.ESRI_Subtypes.Add(cadSubLayer.Value, new WebFeatureLayerInfo.SubLayerInfo
                                {
                                    BlockName = cadSubLayerName,
                                    CadLayerName = subLayerTblRec.ObjectId,
                                    ESRI_ATTRIBUTES = wflInfo.ESRI_ATTRIBUTES,
                                    FeatureQuery = cadSubLayerName,
                                    SubtypeLayer = cadSubLayerName,
                                    SubtypeValue = cadSubLayer.Value
                                });
                            });
                        }
                        BlockTable blkTbl;
                        if (dbExternal == null)
                        {
                            blkTbl = TopTrans.GetObject(Cad.Database.BlockTableId, OpenMode.ForWrite) as BlockTable;
                        }
                        else
                        {
                            blkTbl = TopTrans.GetObject(dbExternal.BlockTableId, OpenMode.ForWrite) as BlockTable;
                        }
                        // Every feature goes into model space of the target database.
                        blkTblRec = TopTrans.GetObject(blkTbl[BlockTableRecord.ModelSpace],
                            OpenMode.ForWrite) as BlockTableRecord;

                        resultEntity.Features.ForEach(entity =>
                        {
                            string layerName = "";
                            bool bSaveAsGroup = false;
                            // Becomes false for the second and later parts of a grouped feature,
                            // so attributes are written only for the first part.
                            bool bIsModifiableEntity = true;
                            Group group = new Group();
                            ObjectIdCollection objIdCollection = new ObjectIdCollection();

                            var attributes = entity.Attributes as JObject;
                            if (isMultiLayer)
                            {
                                // The subtype value is read from the renderer's field. A missing
                                // attribute gives null, and the feature then goes on the main
                                // layer.
                                var subValue = (string)(entity.Attributes as JObject)[resultDrawingInfo.DrawingInfo.Renderer.Field1];
                                // Features with an empty or blank subtype value go on the main layer.
                                if (string.IsNullOrEmpty(subValue) || subValue == " ")
                                {
                                    layerName = szMainLayerName;
                                }
                                else
                                {
                                    layerName = string.Format("{0}_{1}", mainLayerTblRec.Name, subValue);
                                }
                            }
                            else
                            {
                                layerName = szMainLayerName;
                            }
                        
                            // A feature without geometry adds no entity.
                            if (entity.Geometry != null)
                            {
                           
                                // A feature made of more than one part is drawn as several polylines
                                // joined in an anonymous group; the feature id and attributes are then
                                // attached to the group rather than to each part.
                                if (entity.Geometry.FinalResults.Count > 1)
                                {
                                    //多个图形组成的，如果saveasgroup为true，进行group处理
                                    bSaveAsGroup = true;
                                    // The group is registered in ACAD_GROUP under a new GUID name.
                                    // If that dictionary does not exist, the group is not
                                    // registered there.
                                    if (namedDbDic.Contains("ACAD_GROUP"))
                                    {
                                        var acadGroupDict = TopTrans.GetObject((ObjectId)namedDbDic["ACAD_GROUP"],
                                            OpenMode.ForWrite) as DBDictionary;
                                        acadGroupDict.UpgradeOpen();
                                        acadGroupDict.SetAt(Guid.NewGuid().ToString(), group);
                                    }
                                }
                                // Each part in FinalResults is a list of [x, y] points and becomes
                                // one polyline with zero bulge and zero widths.
                                for (int feIndex = 0; feIndex < entity.Geometry.FinalResults.Count; feIndex++)
                                {
                                    Polyline feline = new Polyline();

                                    var entityAttr = new DBDictionary();
                                    entityAttr.TreatElementsAsHard = true;
                                    for (int pointIndex = 0; pointIndex < entity.Geometry.FinalResults[feIndex].Count; pointIndex++)
                                    {
                                        feline.AddVertexAt(pointIndex,
                                            new Point2d(entity.Geometry.FinalResults[feIndex][pointIndex][0],
                                            entity.Geometry.FinalResults[feIndex][pointIndex][1]), 0, 0, 0);
                                    }
                                    // If the sublayer for this value was never created, the polyline
                                    // stays on the current layer.
                                    if (layerTbl.Has(layerTbl[layerName]))
                                    {
                                        feline.LayerId = layerTbl[layerName];
                                    }
                                    // Colour index 256 means ByLayer, so each entity takes the
                                    // renderer colour of the layer it is on.
                                    feline.ColorIndex = 256;
                                    feline.LineWeight = LineWeight.ByLayer;
                                    // AppendEntity gives the polyline the ObjectId that its
                                    // extension dictionary, the group and OriginalIDs need.
                                    blkTblRec.AppendEntity(feline);
                               
                                    if (bSaveAsGroup)
                                    {
                                        objIdCollection.Add(feline.ObjectId);
                                        //有，则说明已经添加过了，不再添加字典，只有在分组的时候才可以设置id范围
                                        if (group.ExtensionDictionary == ObjectId.Null)//保存到拓展词典中，保证不可见性
                                        {
                                            group.CreateExtensionDictionary();
                                            var xDict = TopTrans.GetObject(group.ExtensionDictionary,
                                                            OpenMode.ForWrite) as DBDictionary;
                                            xDict.SetAt(ArcGISDicKey.ESRI_ATTRIBUTES.ToString(), entityAttr);
                                            // For a grouped feature the pair records the group,
                                            // not a polyline. The feature id is null when the OID
                                            // field is missing from the attributes.
                                            wflInfo.OriginalIDs.Add(
                                                new object[] { group.ObjectId, (entity.Attributes as JObject)[wflInfo.OID]?.Value<int>() });
                                        }
                                        else
                                        {
                                            bIsModifiableEntity = false;
                                        }
                                    }
                                    else
                                    {
                                        if (feline.ExtensionDictionary == ObjectId.Null)//保存到拓展词典中，保证不可见性
                                        {
                                            feline.CreateExtensionDictionary();
                                        }
                                        var xDict = TopTrans.GetObject(feline.ExtensionDictionary,
                                            OpenMode.ForWrite) as DBDictionary;
                                        //同上
                                        xDict.SetAt(ArcGISDicKey.ESRI_ATTRIBUTES.ToString(), entityAttr);
                                        // A single-part feature records the polyline itself with
                                        // its feature id, and RemoveWebFeature later erases it
                                        // through this pair.
                                        wflInfo.OriginalIDs.Add(
                                            new object[] { feline.ObjectId, (entity.Attributes as JObject)[wflInfo.OID]?.Value<int>() });
                                    }

                                    if (attributes !=null && attributes.Count > 0 && bIsModifiableEntity)
                                    {
                                        foreach (var item in attributes)
                                        {
                                            Xrecord xRecAttr = new Xrecord();

                                            // The type comes from the field list. An attribute
                                            // with no matching field leaves valueField null, so
                                            // reading its Type throws and the catch below falls
                                            // back to text.
                                            var valueField = resultEntity.Fields.Find(field => field.Name == item.Key);

                                            FeatureLayerEntity.FieldsClass.EsriFieldType fieldType;
                                            try
                                            {
                                                fieldType = (FeatureLayerEntity.FieldsClass.EsriFieldType)Enum.Parse(typeof(FeatureLayerEntity.FieldsClass.EsriFieldType), valueField.Type);
                                            }
                                            catch (Exception e)
                                            {
                                                // Unknown field types are stored as text. Only OID,
                                                // integer, string and double get a typed value; other
                                                // parsed types leave the Xrecord empty.
                                                fieldType = FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeString;//异常的属性类型默认转为字符串类型
                                            }

                                            // Example: a double field with value 2.5 stores Real
                                            // 2.5, and an OID field with value 7 stores Int32 7.
                                            switch (fieldType)
                                            {
                                                case FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeOID:
                                                case FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeInteger:
                                                    using (ResultBuffer rstBuff = new ResultBuffer(
                                                        new TypedValue((int)DxfCode.Int32, item.Value?.Value<int>())))
                                                    {
                                                        xRecAttr.Data = rstBuff;
                                                    }                                              
                                                    break;
                                                case FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeString:
                                                    using (ResultBuffer rstBuff = new ResultBuffer(
                                                                new TypedValue((int)DxfCode.Text, item.Value?.Value<string>())))
                                                    {
                                                        xRecAttr.Data = rstBuff;
                                                    }
                                                    break;
                                                case FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeDouble:
                                                    using (ResultBuffer rstBuff = new ResultBuffer(
                                                                new TypedValue((int)DxfCode.Real, item.Value?.Value<double>())))
                                                    {
                                                        xRecAttr.Data = rstBuff;
                                                    }
                                                    break;
                                            }

                                            entityAttr.TreatElementsAsHard = true;
                                            entityAttr.SetAt(item.Key, xRecAttr);
                                            TopTrans.AddNewlyCreatedDBObject(xRecAttr, true);
                                        }
                                        // The attribute dictionary is added to the transaction
                                        // only when it received attributes.
                                        TopTrans.AddNewlyCreatedDBObject(entityAttr, true);
                                    }
                                    TopTrans.AddNewlyCreatedDBObject(feline, true);
                                }
                                if (bSaveAsGroup)
                                {
                                    // Members are added only after every part has been appended,
                                    // since Append needs their object ids.
                                    group.Append(objIdCollection);
                                    TopTrans.AddNewlyCreatedDBObject(group, true);
                                }
                                else
                                {
                                    // A single-part feature needs no group, so the unused group
                                    // and id collection are disposed.
                                    group.Dispose();
                                    objIdCollection.Dispose();
                                }
                            }
                        });

                        if (dbExternal == null)
                        {
                            // Add would throw for a name already present, but that case was
                            // skipped earlier by the key check.
                            ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Add(layer.Name, wflInfo);
                            ContentPalette?.UpdateWebFeatureLayers(new List<WebFeatureLayerInfo>
                        { wflInfo });
                            CadConsole.WriteLine(string.Format(L("Add {0} web feature successed!") + "\n", layer.Name));
                        }
                        else
                        {
                            // In external mode the record goes only to the caller's map and the
                            // palette is not changed.
                            webFeatureLayers.Add(layer.Name, wflInfo);
                        }

                    }
                }
            }
            finally
            {
                Cad.Database.DisableUndoRecording(false);
            }
        }

        
        /// <summary>
        /// Locks or unlocks CAD layers by substring. With bRootMenu, every layer whose name
        /// contains any web feature key gets bIsLock; otherwise every layer whose name contains
        /// szKeyName does. Example: key Roads matches both ESRI_Roads and ESRI_Roads_2.
        /// </summary>
        public static void WebFeatureLayerLockStatusControl(bool bRootMenu, bool bIsLock, string szKeyName = "")
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
            {
                return;
            }
            using (Transaction trans = Cad.StartTransaction)
            {
                foreach (ObjectId layerObjId in (LayerTable)
                    trans.GetObject(Cad.Database.LayerTableId, OpenMode.ForWrite))
                {
                    LayerTableRecord layerRecord = trans.GetObject(layerObjId, OpenMode.ForWrite) as LayerTableRecord;
                    if (bRootMenu)
                    {
                        foreach (var webFeatureKey in ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys)
                        {
                            if (layerRecord.Name.Contains(webFeatureKey))
                            {
                                layerRecord.IsLocked = bIsLock;
                                break;
                            }
                        }
                        continue;
                    }
                    if (layerRecord.Name.Contains(szKeyName))
                    {
                        layerRecord.IsLocked = bIsLock;
                    }
                }
                trans.Commit();
            }
            // The display is refreshed after the commit, and then the lock-copy handler is
            // attached again.
            Cad.Editor.UpdateScreen();
            RegisterDBObjectModifiedEvent(true);
        }

        /// <summary>
        /// Reads one layer's lock flag in a short read-only transaction.
        /// </summary>
        public static bool GetLayerLockStatus(string szLayerName)
        {
            // A layer that does not exist is reported as locked.
            bool bIsLock = true;

            using (Transaction trans = Cad.StartTransaction)
            {
                LayerTable layerTbl = trans.GetObject(Cad.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTbl.Has(szLayerName))
                {
                    bIsLock = (trans.GetObject(layerTbl[szLayerName], OpenMode.ForRead) as LayerTableRecord).IsLocked;
                }
                trans.Commit();
            }
            return bIsLock;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new access token and saves it in the local
        /// settings. On failure it prints a reason and returns false.
        /// </summary>
        public static bool RefreshToken()
        {
            NetHelper.HttpRequestParameters refreshToken =
                new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
            refreshToken.Uri = NetHelper.RequestDict[NetHelper.RequestType.kRequestRefreshToken](new string[]
            {
                "YOUR_CLIENT_ID",localSetting.AuthorizeInfo.RefreshToken
            });
            NetHelper.HttpResponseResult httpRslt;
            NetHelper.WebRequestInvoke(refreshToken, out httpRslt);
            if (httpRslt.StatusCode != System.Net.HttpStatusCode.OK)
            {
                CadConsole.WriteLine(L("Sending refresh-token request failed!"));
                return false;
            }

            var resultAuth = JsonConvert.DeserializeObject<NetHelper.AuthorizeSuccessed>(httpRslt.Body);
            // A 200 reply without an access token is read again as an error object, to get its
            // description.
            if (string.IsNullOrEmpty(resultAuth.AccessToken))
            {
                var resultFailed = JsonConvert.DeserializeObject<NetHelper.AuthorizeError>(httpRslt.Body);
                if (!string.IsNullOrEmpty(resultFailed.ErrorDetails.ErrorDescription))
                {
                    CadConsole.WriteLine(resultFailed.ErrorDetails.ErrorDescription);
                }
                else
                {
                    CadConsole.WriteLine(L("Refresh token failed!"));
                }
                return false;
            }
            localSetting.AuthorizeInfo.AccessToken = resultAuth.AccessToken;
            // Only the access token is replaced, and the settings are then written out again.
            localSetting.SaveToXml();

            return true;
        }

        /// <summary>
        /// Erases the layer's transient tile images in every viewport and removes the layer from
        /// the current drawing's list.
        /// </summary>
        public static void RemoveMapLayer(JsonMapImageDetail jsonMapImgDetail)
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return;
            if (jsonMapImgDetail == null)
            {
                CadConsole.WriteLine(L("Remove map Layer failed!") + "\n");
                return;
            }
            jsonMapImgDetail.TileMapDic.Keys.ToList().ForEach(vpNum =>
            {
                jsonMapImgDetail.TileMapDic[vpNum].EraseTransient();
            });

            ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers.Remove(jsonMapImgDetail);
            CadConsole.WriteLine(String.Format(L("Remove {0} map layer successed!") + "\n", jsonMapImgDetail.Name));
        }

        /// <summary>
        /// Deletes one web feature. It removes its ESRI_WEBFEATURELAYERS entry, unlocks its main
        /// and subtype layers, erases every entity or group listed in OriginalIDs, and removes it
        /// from the record. The CAD layers themselves are kept.
        /// </summary>
        public static void RemoveWebFeature(WebFeatureLayerInfo wflInfo)
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return;
            Cad.Database.DisableUndoRecording(true);
            using (Transaction trans = Cad.StartTransaction)
            {
                ObjectId dwgObjId;
                if (CadHelper.GetDictionaryContentByName(trans, ArcGISDicKey.ESRI_WEBFEATURELAYERS
                .GetDescription(), out dwgObjId))
                {
                    DBDictionary webFeatureDic = trans.GetObject(dwgObjId, OpenMode.ForWrite) as DBDictionary;
                    foreach (var child in webFeatureDic)
                    {
                        // Removing an entry while the dictionary is being enumerated depends on
                        // the CAD dictionary allowing it; the match ignores case.
                        if (child.Key.EqualNoCase(wflInfo.ServiceFullName))
                        {
                            webFeatureDic.Remove(child.Value);
                        }
                    }
                }
                string szMainLayerName = string.Format("ESRI_{0}", wflInfo.ServiceFullName);
                LayerTable layerTbl = trans.GetObject(Cad.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Layers are unlocked before erasing, because entities on locked layers cannot be
                // opened for write.
                if(layerTbl.Has(layerTbl[szMainLayerName]))
                {
                    (trans.GetObject(layerTbl[string.Format("ESRI_{0}", wflInfo.ServiceFullName)], 
                        OpenMode.ForWrite) as LayerTableRecord).IsLocked = false;
                }
                
                wflInfo.ESRI_Subtypes.Keys.ToList().ForEach(subLayer =>
                {
                    var subLayerName = string.Format("{0}_{1}", szMainLayerName, subLayer);
                    if(layerTbl.Has(layerTbl[subLayerName]))
                    {
                        (trans.GetObject(layerTbl[subLayerName],
                        OpenMode.ForWrite) as LayerTableRecord).IsLocked = false;
                    }
                });

                wflInfo.OriginalIDs.ForEach(obj =>
                {
                    // Index 0 of each pair is the id of the entity or group that was created for
                    // the feature.
                    var dbObj = trans.GetObject((ObjectId)obj[0], OpenMode.ForWrite);
                    // A group's member entities are erased first, then the group itself.
                    if (dbObj is Group)
                    {
                        Group group = dbObj as Group;
                        foreach (var objId in group.GetAllEntityIds())
                        {
                            trans.GetObject(objId, OpenMode.ForWrite).Erase();
                        }
                        group.Erase();
                        return;
                    }
                    dbObj.Erase();
                });

                trans.Commit();
            }

            // The record is removed only after the drawing changes have been committed.
            ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Remove(wflInfo.ServiceFullName);
            CadConsole.WriteLine(string.Format(L("Remove web feature {0} seccessed!") + "\n", wflInfo.ServiceFullName));
            Cad.Database.DisableUndoRecording(false);
        }

        /// <summary>
        /// Opens the attribute table dialog for an optional web feature and sublayer. The drawing
        /// must contain at least one web feature.
        /// </summary>
        public static Int32 OpenAttributesTable(string szWebFeatureName = "", string szSubLayer = "")
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;

            if (ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Count == 0)
            {
                CadConsole.WriteLine(L("Please try again after adding a web feature!") + "\n");
                return 0;
            }
            var attrTable = new AttributesTable(szWebFeatureName, szSubLayer)
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(attrTable);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            attrTable.ShowDialog();

            return 1;
        }

        /// <summary>
        /// Chooses the features to edit and opens AttributesEditor on them. Global mode takes any
        /// preselection or prompts freely, and accepts the selection only if some entity is on a
        /// layer containing ESRI_. Otherwise the selection is limited to the named web feature's
        /// main and subtype layers, or to cadLayerName when one is given.
        /// </summary>
        public static Int32 IdentifyFeature(bool bIsGlobalIdentify = true,
             string szWebFeatureName = "", string cadLayerName = "")
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return 0;

            // Non-global mode needs a web feature that the current drawing knows by name.
            if (!bIsGlobalIdentify &&
                !ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.Contains(szWebFeatureName))
                return 0;
            PromptSelectionResult slctRst = null;

            var impliedObjs = new List<ObjectId>();
            SelectionSet selectDicts = null;
            // SelectImplied returns the pickfirst set that UsePickSet allows. Any status other
            // than OK means nothing was preselected.
            slctRst = Cad.Editor.SelectImplied();
            if (slctRst.Status != PromptStatus.OK)
            {
                if (!bIsGlobalIdentify)
                {
                    if (string.IsNullOrEmpty(szWebFeatureName))
                        return 0;
                    List<TypedValue> tValueList = new List<TypedValue>();
                    if (string.IsNullOrEmpty(cadLayerName))
                    {
                        // The filter matches the main layer or any subtype layer of this web
                        // feature.
                        tValueList.Add(new TypedValue((int)DxfCode.Operator, "<OR"));
                        tValueList.Add(new TypedValue((int)DxfCode.LayerName, "ESRI_" + szWebFeatureName));
                        ArcGISInfoDic[CadDocument.FullPath].
                            WebFeatureLayers[szWebFeatureName].ESRI_Subtypes.Keys.ToList().
                            ForEach(subLayer =>
                            {
                                var cadSubLayer = ArcGISInfoDic[CadDocument.FullPath].
                                WebFeatureLayers[szWebFeatureName].ESRI_Subtypes[subLayer].SubtypeLayer;
                                tValueList.Add(new TypedValue((int)DxfCode.LayerName, cadSubLayer));
                            });
                        tValueList.Add(new TypedValue((int)DxfCode.Operator, "OR>"));
                    }
                    else
                    {
                        tValueList.Add(new TypedValue((int)DxfCode.LayerName, cadLayerName));
                    }

                    // Example: feature Roads with subtype layers ESRI_Roads_1 and ESRI_Roads_2
                    // gives the filter <OR, ESRI_Roads, ESRI_Roads_1, ESRI_Roads_2, OR>.
                    SelectionFilter sltFilter = new SelectionFilter(tValueList.ToArray());
                    slctRst = Cad.Editor.
                        GetSelection(new PromptSelectionOptions(), sltFilter);
                }
                else
                {
                    slctRst = Cad.Editor.GetSelection(new PromptSelectionOptions());
                    if (slctRst.Status != PromptStatus.OK)
                        return 0;
                    if (!IsFoundAnyFeatures(slctRst.Value))
                    {
                        CadConsole.WriteLine("\n" + L("No features found...."));
                        return 0;
                    }
                }

                // A cancelled prompt or an empty selection ends the method with 0.
                if (slctRst.Status != PromptStatus.OK || slctRst.Value.Count == 0)
                    return 0;
                selectDicts = slctRst.Value;
            }
            else//implied
            {
                if (!bIsGlobalIdentify)
                {
                    // Same layer list as the filter above, used to keep only the preselected
                    // entities that are on those layers.
                    var layerNameList = new List<string>();

                    layerNameList.Add("ESRI_" + szWebFeatureName);
                    ArcGISInfoDic[CadDocument.FullPath].
                        WebFeatureLayers[szWebFeatureName].ESRI_Subtypes.Keys.ToList().
                        ForEach(subLayer =>
                        {
                            var cadSubLayer = ArcGISInfoDic[CadDocument.FullPath].
                            WebFeatureLayers[szWebFeatureName].ESRI_Subtypes[subLayer].SubtypeLayer;
                            layerNameList.Add(cadSubLayer);
                        });
                    using (Transaction trans = Cad.StartTransaction)
                    {
                        foreach (ObjectId objId in slctRst.Value.GetObjectIds())
                        {
                            var ent = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                            if (ent == null)
                                continue;
                            if (layerNameList.Contains(ent.Layer))
                            {
                                impliedObjs.Add(objId);
                            }
                        }
                        trans.Commit();
                    }
                    // If none of the preselected objects belong to this web feature, the selection
                    // is cleared and the method calls itself to prompt with the layer filter.
                    if (impliedObjs.Count == 0)
                    {
                        Cad.Editor.SetImpliedSelection(new ObjectId[] { });
                        // This call returns 0 even when the nested call goes on to open the
                        // dialog.
                        IdentifyFeature(false, szWebFeatureName);
                        return 0;
                    }
                    // The pickfirst set is narrowed to the matching entities, so only they stay
                    // selected in the drawing.
                    Cad.Editor.SetImpliedSelection(impliedObjs.ToArray());
                    selectDicts = SelectionSet.FromObjectIds(impliedObjs.ToArray());
                }
                else
                {
                    if (!IsFoundAnyFeatures(slctRst.Value))
                    {
                        CadConsole.WriteLine("\n" + L("No features found...."));
                        return 0;
                    }
                    selectDicts = slctRst.Value;
                }
            }

            var attrEditor = new AttributesEditor(selectDicts)
            {
                ShowInTaskbar = false,
            };
            System.Windows.Interop.WindowInteropHelper windowInteropHelper =
                new System.Windows.Interop.WindowInteropHelper(attrEditor);
            windowInteropHelper.Owner = Application.MainWindow.Handle;
            attrEditor.ShowDialog();
            return 1;
        }

        /// <summary>
        /// Returns false for a null set. Otherwise it returns true at the first entity whose layer
        /// name contains ESRI_.
        /// </summary>
        private static bool IsFoundAnyFeatures(SelectionSet selSet)
        {
            if (selSet == null)
                return false;
            using (Transaction trans = Cad.StartTransaction)
            {
                foreach (ObjectId objId in selSet.GetObjectIds())
                {
                    var ent = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (ent == null)
                        continue;
                    // Any entity on a layer whose name contains "ESRI_" counts as a feature.
                    if (ent.Layer.Contains("ESRI_"))
                    {
                        return true;
                    }
                }
                trans.Commit();
            }
            return false;
        }
        /// <summary>
        /// Requires a registered drawing; otherwise nothing is drawn or stored.
        /// </summary>
        public static void SetProjectArea(BoundingBox bounding)
        {
            if (!ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return;

            // The project area is drawn first, then saved per drawing; it replaces any earlier
            // area.
            RxUtils.GsDrawProjectArea(bounding.Pt3dLB, bounding.Pt3dRT);
            // The stored object keeps the bounding box, which is later read as
            // ProjectArea.Bounding for saving, zooming and querying.
            TransientProjectArea projectArea = new TransientProjectArea(bounding);
            ArcGISInfoDic[CadDocument.FullPath].ProjectArea = projectArea;
        }

        /// <summary>
        /// Zooms to the combined extents of the listed entities and of the members of listed
        /// groups. When subLayerName is given, only entities on that layer are counted.
        /// </summary>
        public static void ZoomToFeatureLayer(List<object[]> objLst, string subLayerName = null)
        {
            // 得到 BoundingBox
            // The box starts at the first entity's extents, so the origin is not taken in.
            Extents3d? geoExtent = null;
            using (Transaction trans = Cad.StartTransaction)
            {
                objLst.ForEach(objArray =>
                {
                    // Index 0 of each pair is an entity or a group id, as recorded by
                    // AddWebFeatureLayer in OriginalIDs.
                    var dbObj = trans.GetObject((ObjectId)objArray[0], OpenMode.ForRead);
                    if (dbObj is Entity)
                    {
                        if (string.IsNullOrEmpty(subLayerName) || (dbObj as Entity).Layer.Equals(subLayerName))
                        {
                            geoExtent = geoExtent.Union((dbObj as Entity).GeometricExtents);
                        }
                    }
                    if (dbObj is Group)
                    {
                        foreach (ObjectId objId in (dbObj as Group).GetAllEntityIds())
                        {
                            var ent = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                            if (ent != null)
                            {
                                if (string.IsNullOrEmpty(subLayerName) || ent.Layer.Equals(subLayerName))
                                {
                                    geoExtent = geoExtent.Union(ent.GeometricExtents);
                                }
                            }
                        }
                    }
                });
                trans.Commit();
            }
            // An empty id list leaves the extents at their default, which is then passed straight
            // to the zoom.
            Extents3d zoomExtent = geoExtent.GetValueOrDefault();
            CadHelper.ZoomToView(new BoundingBox(zoomExtent.MinPoint.X, zoomExtent.MinPoint.Y,
                zoomExtent.MaxPoint.X, zoomExtent.MaxPoint.Y));
        }

        #endregion
    }
}
