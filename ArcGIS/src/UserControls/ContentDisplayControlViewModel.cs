/*
 * Backs a content panel with three node lists: map image layers, web feature layers and document
 * features. It handles the panel's routed commands, most of which take a Node from the command
 * parameter, test what its WrappedContent holds, and pass the work to ArcGISCommand, CadHelper or
 * the layer's tile maps. A JsonMapImageDetail keeps one tile map per viewport number in
 * TileMapDic. Showing, hiding, reordering and redrawing a map work by setting a tile map's Abort
 * flag and then erasing or redrawing its transient image. Removals unload the layer through
 * ArcGISCommand before the node leaves its list.
 */
using ArcGIS.Common;
using ArcGIS.Forms;
using ArcGIS.Prop;
using ArcGIS.WebFeature;
using ArcGIS.WorldMapImage;
using CADFramework;
using CADFramework.Common;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArcGIS.UserControls
{
    class ContentDisplayControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three lists. The handlers use them directly as well as through
        /// the properties, and both return the same instances.
        /// </summary>
        private ObservableCollection<Node> mapNodeList;
        private ObservableCollection<Node> webFeatureNodeList;
        private ObservableCollection<Node> docFeatureNodeList;

        /// <summary>
        /// Replacing a whole collection raises PropertyChanged so bindings pick up the new
        /// instance. Adding or removing nodes is reported by ObservableCollection itself and never
        /// reaches this setter.
        /// </summary>
        public ObservableCollection<Node> MapNodeList
        {
            get { return mapNodeList; }
            set
            {
                mapNodeList = value;
                OnPropertyChanged(nameof(MapNodeList));
            }
        }


        public ObservableCollection<Node> WebFeatureNodeList
        {
            get { return webFeatureNodeList; }
            set
            {
                webFeatureNodeList = value;
                OnPropertyChanged(nameof(WebFeatureNodeList));
            }
        }


        public ObservableCollection<Node> DocFeatureNodeList
        {
            get { return docFeatureNodeList; }
            set
            {
                docFeatureNodeList = value;
                OnPropertyChanged(nameof(DocFeatureNodeList));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass the property name explicitly; when this is called with no argument from
        /// inside a property, CallerMemberName supplies that member's name.
        /// </summary>
        protected internal virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// All three lists start empty rather than null, so every handler can enumerate them before
        /// any layer is loaded.
        /// </summary>
        public ContentDisplayControlViewModel()
        {
            MapNodeList = new ObservableCollection<Node>();
            WebFeatureNodeList = new ObservableCollection<Node>();
            DocFeatureNodeList = new ObservableCollection<Node>();
        }

        /// <summary>
        /// Parameter must be an object array with the owning collection at index 0 and the node at
        /// index 1. A collection matching neither list removes nothing but still marks the command
        /// handled.
        /// </summary>
        public void RemoveNode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Object[] arr = e.Parameter as Object[];
            Node selectedNode = arr[1] as Node;
            var root = arr[0] as ObservableCollection<Node>;
            // This is a reference comparison: the node's own list instance decides which removal
            // path runs.
            if (root == this.MapNodeList)
            {
                RemoveMap(selectedNode);
            }
            else if (root == this.WebFeatureNodeList)
            {
                RemoveWebFeature(selectedNode);
            }
            e.Handled = true;
        }

        public void ExtractAllMapLayer_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Looks up the active drawing's layer info by its full path and exports every world
            // map layer, with one save dialog per layer.
            ExtractMapLayerImage(ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WorldMapLayers);
            e.Handled = true;
        }

        /// <summary>
        /// For each layer, asks for a target file and copies the image cached for the active
        /// viewport to it. For a drawing named site.dwg and a layer named Imagery, the suggested
        /// name is site_Imagery. Nothing is written when the dialog is cancelled, when the layer
        /// has no tile map for the current viewport, or when that tile map has no image path.
        /// </summary>
        public void ExtractMapLayerImage(List<JsonMapImageDetail> mapDetailList)
        {
            mapDetailList.ForEach(mapDetail =>
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "图片(*.png)|*.png";
                saveFileDialog.FileName = string.Format("{0}_{1}", System.IO.Path.GetFileNameWithoutExtension(CadDocument.Name), mapDetail.Name);
                // The dialog is shown before the viewport check, so a path is requested even for a
                // layer that then has nothing to export.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && mapDetail.TileMapDic.Keys.Contains(Cad.Editor.CurrentViewportNumber()))
                {
                    var curPath = mapDetail.TileMapDic[Cad.Editor.CurrentViewportNumber()].CurrentImagePath;
                    if (!string.IsNullOrEmpty(curPath))
                    {
                        try
                        {
                            // Overwrite is allowed, so an existing file at the chosen path is
                            // replaced. A copy failure is reported on the CAD console and does not
                            // stop the remaining layers.
                            System.IO.File.Copy(curPath, saveFileDialog.FileName, true);
                            CadConsole.WriteLine("导出 " + mapDetail.Name + " 地图成功！\n");
                        }
                        catch (Exception)
                        {
                            CadConsole.WriteLine("导出 " + mapDetail.Name + " 地图失败！\n");
                        }
                    }
                }
                // Disposed on each pass, since a new dialog is created for every layer.
                saveFileDialog.Dispose();
            });
        }


        public void ExtractMapLayer_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            // With no node the command is left unhandled. Otherwise it is marked handled even when
            // the node holds something other than a map layer.
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                ExtractMapLayerImage(new List<JsonMapImageDetail>() { mapDetail });
            }
            e.Handled = true;
        }

        public void Visibility_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            Object[] arr = e.Parameter as Object[];
            Node node = arr[0] as Node;
            // Parameter is the node followed by the target state; the unboxing cast requires index
            // 1 to be a bool.
            bool toVisible = (bool)arr[1];

            // This is an exact type check, so content of a type derived from JsonMapImageDetail is
            // rejected here, although the pattern below would accept it.
            if (node.WrappedContent.GetType() != typeof(JsonMapImageDetail)) return;

            if (node.WrappedContent is JsonMapImageDetail jsonMapImageDetail)
            {
                SwitchVisibility(jsonMapImageDetail, toVisible);
            }
        }

        // 切换地图可见性
        public void SwitchVisibility(JsonMapImageDetail jsonMapImageDetail, bool toVisible)
        {
            // Only viewports that already have a tile map for this layer are touched. Showing
            // clears Abort before starting the asynchronous redraw, and hiding sets Abort before
            // erasing the transient image. Visible is updated after the loops and is the flag
            // RedrawMapLayer checks.
            if (toVisible)
            {
                foreach (int vpNum in ArcGIS.Common.CadHelper.GetAllViewportNumber())
                {
                    if (jsonMapImageDetail.TileMapDic.Keys.Contains(vpNum))
                    {
                        jsonMapImageDetail.TileMapDic[vpNum].Abort = false;
                        jsonMapImageDetail.TileMapDic[vpNum]?.DrawTransientImageAsync(true);
                    }
                }

                jsonMapImageDetail.Visible = true;
            }
            else
            {
                foreach (int vpNum in ArcGIS.Common.CadHelper.GetAllViewportNumber())
                {
                    if (jsonMapImageDetail.TileMapDic.Keys.Contains(vpNum))
                    {
                        jsonMapImageDetail.TileMapDic[vpNum].Abort = true;
                        jsonMapImageDetail.TileMapDic[vpNum].EraseTransient();
                    }
                }

                jsonMapImageDetail.Visible = false;
            }

        }

        // 移除所有地图
        public void RemoveAllMaps(Object sender, ExecutedRoutedEventArgs e)
        {
            // Every map layer is unloaded through ArcGISCommand first. The list is cleared only
            // after the loop, because changing an ObservableCollection while enumerating it
            // throws.
            foreach (Node node in mapNodeList)
            {
                if (node.WrappedContent is JsonMapImageDetail mapDetail)
                {
                    ArcGISCommand.RemoveMapLayer(mapDetail);
                }
            }
            mapNodeList.Clear();
            e.Handled = true;
        }

        /// <summary>
        /// 切换动态状态
        /// </summary>
        public void SwitchDynamicState_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail jsonMapImageDetail)
            {
                // The layer's Dynamic flag mirrors the node's IsDynamic, whatever value the node
                // holds when the command runs.
                if (selectedNode.IsDynamic)
                {
                    jsonMapImageDetail.Dynamic = true;
                }
                else
                {
                    jsonMapImageDetail.Dynamic = false;
                }
            }
            e.Handled = true;
        }

        // 重新绘制图层
        public void RedrawMapLayer_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // The tiled viewport state is first written to the database under a document lock. Any
            // exception is swallowed so that the redraw still runs.
            try
            {
                using (Cad.LockDocument)
                {
                    Cad.Editor.UpdateTiledViewportsInDatabase();
                }
            }
            catch (Exception)
            {
            }
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                RedrawMapLayer(mapDetail);
            }

            e.Handled = true;
        }

        // 重新绘制所有地图图层
        public void RedrawAllMapLayers_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (Cad.LockDocument)
                {
                    Cad.Editor.UpdateTiledViewportsInDatabase();
                }
            }
            catch (Exception)
            {
            }
            // Layers are redrawn in list order, each through RedrawMapLayer, so hidden ones are
            // skipped.
            foreach (Node node in MapNodeList)
            {
                if (node.WrappedContent is JsonMapImageDetail mapDetail)
                {
                    RedrawMapLayer(mapDetail);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// 重新绘制地图图层
        /// </summary>
        private void RedrawMapLayer(JsonMapImageDetail mapDetail)
        {
            // Only a visible layer is redrawn, and only in the current viewport; layers with no
            // tile map for that viewport are skipped.
            if (mapDetail.Visible && mapDetail.TileMapDic.Keys.Contains(Cad.Editor.CurrentViewportNumber()))
            {
                mapDetail.TileMapDic[Cad.Editor.CurrentViewportNumber()]?.DrawTransientImageAsync(true);
            }
        }

        // 调整透明度
        public void AdjustTransparency_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                try
                {
                    using (Cad.LockDocument)
                    {
                        Cad.Editor.UpdateTiledViewportsInDatabase();
                    }
                }
                catch (Exception)
                {
                }

                // The popup opens at the mouse click. PointToScreen returns device pixels, while a
                // WPF window's Top and Left are in 1/96-inch units, so both are divided by DPI/96.
                // At 144 DPI the divisor is 1.5, and a click at screen (600, 300) places the
                // window at Left 400, Top 200. DpiX is used for both axes, and sender must be a
                // UserControl.
                TransparencyControl transparencyControl = new TransparencyControl(mapDetail);
                double SizeDivisor;
                using (var graphics = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
                    SizeDivisor = graphics.DpiX / 96f;
                var clickPosition = Mouse.GetPosition(sender as UserControl);
                transparencyControl.Top = ((sender as UserControl).PointToScreen(clickPosition).Y) / SizeDivisor;
                transparencyControl.Left = ((sender as UserControl).PointToScreen(clickPosition).X) / SizeDivisor;
                transparencyControl.Show();
            }
            e.Handled = true;
        }

        public void IdentifyMapLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                ArcGISCommand.IdentifyMapLayer(mapDetail);
            }

            e.Handled = true;
        }

        // 缩放到所有地图
        public void ZoomToAllMapExtents_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Layers without a FullExtent are skipped. The others are merged at Z=0 into one box
            // for the zoom; the box starts at the first of them, so the origin is not taken in,
            // and with none the view stays as it is.
            Extents3d? allExtents = null;
            foreach (var node in mapNodeList)
            {
                if (node.WrappedContent is JsonMapImageDetail mapDetail 
                    && mapDetail.FullExtent != null)
                {
                    BoundingBox mapBox = mapDetail.FullExtent;
                    Extents3d extents3d = new Extents3d(new Point3d(mapBox.XMin, mapBox.YMin, 0),new Point3d(mapBox.XMax, mapBox.YMax, 0));
                    allExtents = allExtents.Union(extents3d);
                }
            }

            // Converts the merged box back to a BoundingBox, keeping only X and Y.
            if (allExtents is Extents3d zoomExtents)
                CadHelper.ZoomToView(new BoundingBox(zoomExtents.MinPoint.X, zoomExtents.MinPoint.Y, zoomExtents.MaxPoint.X, zoomExtents.MaxPoint.Y));
            e.Handled = true;
        }

        public void ZoomToMapExtents_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                // A layer without a FullExtent returns early and leaves the command unhandled.
                if (mapDetail.FullExtent == null)
                {
                    return;
                }
                CadHelper.ZoomToView(mapDetail.FullExtent);
            }
            e.Handled = true;
        }

        public void TopLayerCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                // Moves the node to the front of MapNodeList. For a visible layer, the first loop
                // aborts and erases the image in every viewport, and only then does a second loop
                // clear Abort and start the redraws. Hidden layers are only reordered.
                MapNodeList.Remove(selectedNode);
                MapNodeList.Insert(0, selectedNode);
                if (mapDetail.Visible)
                {
                    foreach (int vpNum in ArcGIS.Common.CadHelper.GetAllViewportNumber())
                    {
                        if (mapDetail.TileMapDic.Keys.Contains(vpNum))
                        {
                            mapDetail.TileMapDic[vpNum].Abort = true;
                            mapDetail.TileMapDic[vpNum].EraseTransient();
                        }
                    }

                    foreach (int vpNum in ArcGIS.Common.CadHelper.GetAllViewportNumber())
                    {
                        if (mapDetail.TileMapDic.Keys.Contains(vpNum))
                        {
                            mapDetail.TileMapDic[vpNum].Abort = false;
                            mapDetail.TileMapDic[vpNum]?.DrawTransientImageAsync(true);
                        }
                    }

                }
            }
        }

        public void MapLayerSnapshotCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is ignored; the snapshot does not depend on the selected node.
            ArcGISCommand.Entry_Snapshot();
        }

        //显示元数据
        public void MapProperty_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is JsonMapImageDetail mapDetail)
            {
                // Opens AboutMapUri when it is set and falls back to SourceUri otherwise.
                if (string.IsNullOrEmpty(mapDetail.AboutMapUri))
                {
                    System.Diagnostics.Process.Start(mapDetail.SourceUri);
                }
                else
                {
                    System.Diagnostics.Process.Start(mapDetail.AboutMapUri);
                }
            }
            e.Handled = true;
        }

        //移除地图
        public void RemoveMap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            RemoveMap(selectedNode);
            e.Handled = true;

        }

        //移除地图
        private void RemoveMap(Node node)
        {
            // The node leaves MapNodeList even when its content is not a map layer, in which case
            // nothing is unloaded through ArcGISCommand.
            if (node.WrappedContent is JsonMapImageDetail mapDetail)
            {
                ArcGISCommand.RemoveMapLayer(mapDetail);
            }
            MapNodeList.Remove(node);
        }

        // 缩放到所有要素图层
        public void ZoomToAllFeatureExtents_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Gathers the OriginalIDs of every web feature layer into one list and zooms to all of
            // them in a single call, passing null as the service name.
            List<Object[]> IDs = new List<Object[]>();
            foreach (var node in webFeatureNodeList)
            {
                if (node.WrappedContent is WebFeatureLayerInfo featureLayerInfo)
                {
                    IDs.AddRange(featureLayerInfo.OriginalIDs);
                }
            }
            ArcGISCommand.ZoomToFeatureLayer(IDs, null);
        }

        //打开图层属性表
        public void OpenAttributesTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is WebFeatureLayerInfo layerInfo)
            {
                ArcGISCommand.OpenAttributesTable(layerInfo.ServiceFullName, "");
            }
            e.Handled = true;
        }

        //查询要素
        public void IdentifyWebFeature_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            // A top-level layer is identified by its service name with an empty second name. For a
            // sublayer, the parent is found by NodeName in webFeatureNodeList and must be present
            // there. With service Roads and sublayer Bridges, the second name becomes
            // ESRI_Roads_Bridges.
            if (selectedNode.WrappedContent is WebFeatureLayerInfo layerInfo)
            {
                ArcGISCommand.IdentifyFeature(false, layerInfo.ServiceFullName, "");
            }
            else if(!string.IsNullOrEmpty(selectedNode.FatherNodeName))//如果是子图层
            {
                WebFeatureLayerInfo featureLayerInfo = webFeatureNodeList.FirstOrDefault(n => n.NodeName == selectedNode.FatherNodeName).WrappedContent as WebFeatureLayerInfo;

                string serviceFullName = string.Format("ESRI_{0}_{1}", featureLayerInfo.ServiceFullName, selectedNode.NodeName);

                ArcGISCommand.IdentifyFeature(false, featureLayerInfo.ServiceFullName, serviceFullName);
            }
            e.Handled = true;
        }

        public void RemoveWebFeature_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            RemoveWebFeature(selectedNode);
            e.Handled = true;
        }

        public void RemoveAllWebFeatures(object sender, ExecutedRoutedEventArgs e)
        {
            // Follows the same order as RemoveAllMaps: unload each layer, then clear the list once
            // enumeration has finished.
            foreach (var node in webFeatureNodeList)
            {
                if (node.WrappedContent is WebFeatureLayerInfo layerInfo)
                {
                    ArcGISCommand.RemoveWebFeature(layerInfo);
                }
            }
            webFeatureNodeList.Clear();
            e.Handled = true;
        }

        //移除要素服务
        private void RemoveWebFeature(Node node)
        {
            // The node is removed from webFeatureNodeList whatever its content holds.
            if (node.WrappedContent is WebFeatureLayerInfo featureLayerInfo)
            {
                ArcGISCommand.RemoveWebFeature(featureLayerInfo);
            }
            webFeatureNodeList.Remove(node);
        }

        public void ChangeWebFeatureLockStatusCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is Node selectedNode)) return;

            if (!(selectedNode.WrappedContent is WebFeatureLayerInfo)) return;

            ArcGISCommand.RegisterDBObjectModifiedEvent(false);

            // A top-level node, one with no FatherNodeName, copies its IsLocked onto every child
            // node before the status is applied by node name. For a child node, only its own
            // status is applied.
            if (string.IsNullOrEmpty(selectedNode.FatherNodeName))//如果是要素图层
            {
                selectedNode.Nodes.ForEach((leafNode) => { leafNode.IsLocked = selectedNode.IsLocked; });
            }
            ArcGISCommand.WebFeatureLayerLockStatusControl(false, selectedNode.IsLocked, selectedNode.NodeName);
        }

        //缩放到整个要素服务
        public void ZoomToFeatureExtent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            if (selectedNode.WrappedContent is WebFeatureLayerInfo layerInfo)
            {
                ArcGISCommand.ZoomToFeatureLayer(layerInfo.OriginalIDs, null);
            }
        }

        //缩放到某个子图层
        public void ZoomToSubLayerExtent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameter is the parent node followed by the leaf node. The service name is built
            // from the parent's FatherNodeName and NodeName, so Roads and Bridges give
            // ESRI_Roads_Bridges. The leaf's WrappedContent supplies the IDs to zoom to.
            var objArr = e.Parameter as object[];
            Node father = objArr[0] as Node;
            Node nodeLeaf = objArr[1] as Node;
            if (father == null || nodeLeaf == null) return;
            string str = string.Format("ESRI_{0}", father.FatherNodeName);
            string serviceFullName = string.Format("{0}_{1}", str, father.NodeName);
            if (nodeLeaf.WrappedContent is WebFeatureLayerInfo layerInfo)
            {
                ArcGISCommand.ZoomToFeatureLayer(layerInfo.OriginalIDs, serviceFullName);
            }
        }

        //打开子图层的属性表
        public void IdentifySubLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Node selectedNode = e.Parameter as Node;
            if (selectedNode == null) return;
            // The node is not type-checked. Its FatherNodeName goes where the top-level table call
            // passes ServiceFullName.
            ArcGISCommand.OpenAttributesTable(selectedNode.FatherNodeName, selectedNode.NodeName);

        }

        /// <summary>
        /// Applies this node's lock state first, then recomputes the parent's. Unlocking any child
        /// unlocks the parent, and locking one locks the parent only when all its children are
        /// locked. With three children of which two are locked, locking the third locks the parent.
        /// The parent's new state is only set on its IsLocked property; it is not sent to
        /// WebFeatureLayerLockStatusControl.
        /// </summary>
        public void ChangeWebFeatureLeafLockStatusCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is Node selectedNode)) return;
            ArcGISCommand.RegisterDBObjectModifiedEvent(false);
            ArcGISCommand.WebFeatureLayerLockStatusControl(false, selectedNode.IsLocked, selectedNode.NodeName);
            if (!string.IsNullOrEmpty(selectedNode.FatherNodeName))//如果是子图层
            {
                Node father = webFeatureNodeList.FirstOrDefault(featureNode => featureNode.NodeName == selectedNode.FatherNodeName);
                if (father == null) return;
                if (selectedNode.IsLocked == false)
                {
                    father.IsLocked = false;
                }
                else
                {
                    bool allChecked = true;
                    foreach (var son in father.Nodes)
                    {
                        if (son.IsLocked == false)
                        {
                            allChecked = false;
                            break;
                        }
                    }
                    father.IsLocked = allChecked;

                }
            }
        }


    }
}
