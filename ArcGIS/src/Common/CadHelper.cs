/*
 * Static helpers that tie drawing geometry to the screen and to the drawing database. They read
 * the bounding box of the current view or of a numbered viewport, list tiled viewport numbers,
 * project drawing-space boxes and points to screen pixels, insert a raster image into model space,
 * and zoom the current view onto a box. The box readers build their result from a view's centre
 * point, plus and minus half its width and height. Both screen conversions use the editor's
 * current viewport number, so their pixel results depend on which viewport is active when they
 * run.
 */
using ArcGIS.UserControls;
using CADFramework;
using CADFramework.Common;
using Gssoft.Gscad.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Gssoft.Gscad.Colors;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Windows;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Runtime;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace ArcGIS.Common
{
    public static class CadHelper
    {

        /// <summary>
        /// Looks a name up in the drawing's named objects dictionary through the caller's
        /// transaction. When the name is absent, objId stays ObjectId.Null and the result is false.
        /// </summary>
        public static bool GetDictionaryContentByName(Transaction trans, string szName, out ObjectId objId)
        {
            objId = ObjectId.Null;
            var nameObjDict = trans.GetObject(Cad.Database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
            if (!nameObjDict.Contains(szName))
            {
                return false;
            }
            objId = nameObjDict.GetAt(szName);
            return true;
        }

        // Retrieves the current active view's bounding box.
        public static bool GetCurrentViewBounding(out CADFramework.Common.BoundingBox bBox)
        {
            // The out value is an empty box on every early return, so callers must check the
            // result flag before using it.
            bBox = new CADFramework.Common.BoundingBox();
            var view = Cad.Editor.GetCurrentView();
            if (view == null)
            {
                return false;
            }
            // Half extents around the centre: a view centred at (10, 20) that is 100 wide and 50
            // high gives X from -40 to 60 and Y from -5 to 45.
            double dWidth = view.Width / 2;
            double dHeight = view.Height / 2;
            bBox = new CADFramework.Common.BoundingBox()
            {
                XMin = view.CenterPoint.X - dWidth,
                YMin = view.CenterPoint.Y - dHeight,
                XMax = view.CenterPoint.X + dWidth,
                YMax = view.CenterPoint.Y + dHeight
            };
            return true;
        }

        /// <summary>
        /// Same box calculation as GetCurrentViewBounding, but for the viewport table record behind
        /// a viewport number. Returns false if the number maps to no viewport or the object is not
        /// a viewport record.
        /// </summary>
        public static bool GetBoundingByViewportNumber(int iVpNum, out CADFramework.Common.BoundingBox bBox)
        {
            bBox = new CADFramework.Common.BoundingBox();
            using (var trans = Cad.StartTransaction)
            {
                ObjectId vpId = Cad.Editor.ViewportIdFromNumber(iVpNum);
                if (vpId.IsNull)
                {
                    return false;
                }
                var findViewport = trans.GetObject(vpId, OpenMode.ForRead) as ViewportTableRecord;
                if (findViewport == null)
                {
                    return false;
                }

                double dWidth = findViewport.Width / 2;
                double dHeight = findViewport.Height / 2;
                bBox = new CADFramework.Common.BoundingBox()
                {
                    XMin = findViewport.CenterPoint.X - dWidth,
                    YMin = findViewport.CenterPoint.Y - dHeight,
                    XMax = findViewport.CenterPoint.X + dWidth,
                    YMax = findViewport.CenterPoint.Y + dHeight
                };
                return true;
            }
        }

        /// <summary>
        /// The numbers (CVPORT values) of the drawing's tiled viewports, the "*Active" records of
        /// the viewport table.
        /// </summary>
        public static List<int> GetAllViewportNumber()
        {
            List<int> vpNumList = new List<int>();
            using (var trans = Cad.StartTransaction)
            {
                var vpTable = trans.GetObject(Cad.Database.ViewportTableId, OpenMode.ForRead) as ViewportTable;
                foreach (ObjectId vpId in vpTable)
                {
                    var vpRecord = trans.GetObject(vpId, OpenMode.ForRead) as ViewportTableRecord;
                    if (vpRecord.Name == "*Active")
                    {
                        vpNumList.Add(vpRecord.Number);
                    }
                }
            }
            // The list is empty when no record is named *Active.
            return vpNumList;
        }

        /// <summary>
        /// Projects the box's lower-left and upper-right corners into screen coordinates of the
        /// current viewport and returns their absolute pixel distances as {width, height}.
        /// Convert.ToInt32 rounds to the nearest integer, so a span of 99.6 pixels becomes 100.
        /// </summary>
        public static int[] GetImgPropFromBounding(CADFramework.Common.BoundingBox bBox)
        {
            int[] iRst = new int[2];

            Point3d ptMin = new Point3d(bBox.XMin, bBox.YMin, 0.0);
            Point3d ptMax = new Point3d(bBox.XMax, bBox.YMax, 0.0);
            var ptMinInScreen = Cad.Editor.PointToScreen(ptMin, CADFramework.Cad.Editor.CurrentViewportNumber());
            var ptMaxInScreen = Cad.Editor.PointToScreen(ptMax, CADFramework.Cad.Editor.CurrentViewportNumber());

            int iWidth = Convert.ToInt32(Math.Abs(ptMaxInScreen.X - ptMinInScreen.X));
            int iHeight = Convert.ToInt32(Math.Abs(ptMaxInScreen.Y - ptMinInScreen.Y));

            iRst[0] = iWidth;
            iRst[1] = iHeight;
            return iRst;
        }

        //transfer the cad point to screen position
        public static int[] ConvertPointToScreen(double dSrcX, double dSrcY)
        {
            int[] iRst = new int[2];
            //get caption height & the window left line position
            CommonHelper.GetWindowRect(
                Application.DocumentManager.MdiActiveDocument.Window.Handle,
                out CommonHelper.RECT windowRECT);

            Point3d srcPoint = new Point3d(dSrcX, dSrcY, 0.0);
            var destPoint = Cad.Editor.PointToScreen(srcPoint, CADFramework.Cad.Editor.CurrentViewportNumber());
            // The window rectangle's left and top move the viewport-relative point into desktop
            // coordinates, with fixed pixel offsets added on each axis.
            iRst[0] = Convert.ToInt32(destPoint.X + windowRECT.left + 10);
            iRst[1] = Convert.ToInt32(destPoint.Y + windowRECT.top + 34);
            return iRst;
        }

        /// <summary>
        /// Adds an image of the given file to model space with its lower-left corner at pt3dImgPos,
        /// spanning dWidth by dHeight drawing units along X and Y. The document stays locked for
        /// the whole edit. Every failure returns false before Commit is reached.
        /// </summary>
        public static bool InsertRasterImage(string strImgPath, Point3d pt3dImgPos, int dWidth, int dHeight)
        {
            using (var l = Cad.LockDocument)
            {
                using (var trans = Cad.StartTransaction)
                {
                    //get the model space record
                    var acBlkTbl = trans.GetObject(
                        Cad.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var btrModelSpaceRecord = trans.GetObject(
                      acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    RasterImageDef ri = CreateRasterImageDef(Cad.Database, trans, strImgPath);
                    if (ri == null)
                    {
                        return false;
                    }

                    //create the image & add it to drawing.
                    RasterImage ii = new RasterImage();
                    ii.ImageDefId = ri.ObjectId;

                    // Model space was opened for read; it must be upgraded before an entity can be
                    // appended.
                    btrModelSpaceRecord.UpgradeOpen();
                    ObjectId id = btrModelSpaceRecord.AppendEntity(ii);
                    if (id.IsNull)
                    {
                        return false;
                    }
                    // The image is registered with the transaction before AssociateRasterDef links
                    // it to its definition.
                    trans.AddNewlyCreatedDBObject(ii, true);
                    RasterImage.EnableReactors(true);
                    ii.AssociateRasterDef(ri);

                    // The axis vectors carry the size: a call with 400 and 300 makes the image
                    // cover 400 units in X and 300 units in Y from the insertion point.
                    ii.Orientation = new CoordinateSystem3d(pt3dImgPos, new Vector3d(dWidth, 0, 0), new Vector3d(0, dHeight, 0));
                    trans.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the image dictionary on first use, loads the file into a new definition and
        /// stores it under a name derived from the path. Returns null when the dictionary cannot be
        /// obtained, when the entry cannot be added, or when any step throws. In the last case the
        /// unattached definition is disposed.
        /// </summary>
        private static RasterImageDef CreateRasterImageDef(Database dbTarget, Transaction trans, string strImgPath)
        {
            ObjectId imgDictionaryId = RasterImageDef.GetImageDictionary(dbTarget);
            if (imgDictionaryId.IsNull)
            {
                imgDictionaryId = RasterImageDef.CreateImageDictionary(dbTarget);
            }
            if (imgDictionaryId.IsNull)
            {
                return null;
            }

            DBDictionary dictionary = trans.GetObject(imgDictionaryId, OpenMode.ForRead) as DBDictionary;
            if (dictionary == null)
            {
                return null;
            }

            RasterImageDef rasterDef = new RasterImageDef();
            try
            {
                rasterDef.SourceFileName = strImgPath;
                rasterDef.Load();
                string image = RasterImageDef.SuggestName(dictionary, strImgPath);

                dictionary.UpgradeOpen();
                if (dictionary.SetAt(image, rasterDef).IsNull)
                {
                    return null;
                }
                trans.AddNewlyCreatedDBObject(rasterDef, true);
                return rasterDef;
            }
            catch (Exception)
            {
                rasterDef.Dispose();
                return null;
            }
        }

        //Zoom current view to specified bounding
        public static void ZoomToView(CADFramework.Common.BoundingBox bBox)
        {
            // A null box leaves the view unchanged.
            if (bBox == null)
            {
                return;
            }
            ViewTableRecord view = Cad.Editor.GetCurrentView();
            view.CenterPoint = new Point2d(bBox.Center.X, bBox.Center.Y);

            // Keeps the current view's aspect ratio and fits the box along whichever side limits
            // it, with a 10 percent margin. Example with a 200 by 100 view (ratio 2): a 500 by 100
            // box counts as wide, since 100 * 2 * 1.1 = 220 < 500, so the view becomes 550 by 275.
            // A 100 by 100 box does not, so the view becomes 220 by 110.
            double dRatio = view.Width / view.Height;
            if (bBox.Height * dRatio * 1.1 < bBox.Width)
            {
                view.Width = bBox.Width * 1.1;
                view.Height = bBox.Width / dRatio * 1.1;
            }
            else
            {
                view.Width = bBox.Height * dRatio * 1.1;
                view.Height = bBox.Height * 1.1;
            }
            Cad.Editor.SetCurrentView(view);
        }

    }
}
