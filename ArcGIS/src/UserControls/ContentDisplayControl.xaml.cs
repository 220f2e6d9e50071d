/*
 * WPF code-behind for a control that shows map image layers and web feature layers as tree nodes,
 * each with context menus. The constructor takes the view model from DataContext and forwards each
 * named command binding's Executed event to it. Menu Opened handlers first set check marks from
 * the view model's MapNodeList and WebFeatureNodeList, then hide separators that have nothing
 * visible on one side. Click handlers apply one setting to every node, through the wrapped
 * JsonMapImageDetail or WebFeatureLayerInfo and helpers such as TransparencyControl, ArcGISCommand
 * and WebFeatureSelector. Several handlers find menu items by their fixed position in the menu.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ArcGIS.Prop;
using ArcGIS.Forms;
using ArcGIS.WebFeature;
using ArcGIS.WorldMapImage;
using CADFramework;

namespace ArcGIS.UserControls
{
    /// <summary>
    /// ContentDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class ContentDisplayControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read once in the constructor and used by every handler, so DataContext must already hold
        /// a ContentDisplayControlViewModel. A DataContext assigned later is never picked up here.
        /// </summary>
        private ContentDisplayControlViewModel viewModel;

        public ContentDisplayControl()
        {
            // Must run first: it creates skPanel and the named command bindings used below. The
            // cast on the next line reads DataContext only after this call.
            this.InitializeComponent();
            // Insert code required on object creation below this point.
            this.UseTheScrollViewerScrolling(this.skPanel);
            // If DataContext is not a ContentDisplayControlViewModel, `as` yields null and the
            // first subscription below throws NullReferenceException.
            viewModel = this.DataContext as ContentDisplayControlViewModel;
            // Each binding's Executed event is forwarded to a view model method, so the command
            // logic lives in the view model and this class only does the routing.
            removeNodeCb.Executed += viewModel.RemoveNode_Executed;
            zoomToAllMapExtentsCb.Executed += viewModel.ZoomToAllMapExtents_Executed;
            extractAllMapLayerCb.Executed += viewModel.ExtractAllMapLayer_Executed;
            extractMapLayerCb.Executed += viewModel.ExtractMapLayer_Executed;
            removeAllMapsCb.Executed += viewModel.RemoveAllMaps;
            switchDynamicStateCb.Executed += viewModel.SwitchDynamicState_Executed;
            redrawMapLayerCb.Executed += viewModel.RedrawMapLayer_Executed;
            redrawAllMapLayersCb.Executed += viewModel.RedrawAllMapLayers_Executed;
            adjustTransparencyCb.Executed += viewModel.AdjustTransparency_Executed;
            identifyMapLayerCb.Executed += viewModel.IdentifyMapLayer_Executed;
            zoomToMapExtentsCb.Executed += viewModel.ZoomToMapExtents_Executed;
            TopLayerCb.Executed += viewModel.TopLayerCb_Executed;
            mapLayerSnapshotCb.Executed += viewModel.MapLayerSnapshotCb_Executed;
            mapPropertyCb.Executed += viewModel.MapProperty_Executed;
            removeMapCb.Executed += viewModel.RemoveMap_Executed;
            visibilityCb.Executed += viewModel.Visibility_Executed;
            removeAllWebFeatures.Executed += viewModel.RemoveAllWebFeatures;
            openAttributesTableCb.Executed += viewModel.OpenAttributesTable_Executed;
            identifyWebFeatureCb.Executed += viewModel.IdentifyWebFeature_Executed;
            removeWebFeatureCb.Executed += viewModel.RemoveWebFeature_Executed;
            zoomToFeatureExtentCb.Executed += viewModel.ZoomToFeatureExtent_Executed;
            identifySubLayerCb.Executed += viewModel.IdentifySubLayer_Executed;
            zoomToAllFeatureExtentsCb.Executed += viewModel.ZoomToAllFeatureExtents_Executed;
            zoomToSubLayerCb.Executed += viewModel.ZoomToSubLayerExtent_Executed;
            changeWebFeatureLockStatusCb.Executed += viewModel.ChangeWebFeatureLockStatusCb_Executed;
            changeWebFeatureLeafLockStatusCb.Executed += viewModel.ChangeWebFeatureLeafLockStatusCb_Executed;
        }

        /// <summary>
        /// 滚动条滚动
        /// </summary>
        /// <param name="fElement"></param>
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            fElement.PreviewMouseWheel += (sender, e) =>
            {
                // The wheel event is raised again as a bubbling MouseWheel from the panel, so the
                // enclosing ScrollViewer scrolls even when an inner TreeView would take the wheel.
                // The original is marked handled, so only the raised one scrolls.
                e.Handled = true;
                // Delta is copied unchanged, so one wheel notch (120 in WPF) scrolls the outer
                // viewer by the same amount a native wheel event would.
                var mouseWheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                mouseWheelArgs.RoutedEvent = MouseWheelEvent;
                mouseWheelArgs.Source = sender;
                fElement.RaiseEvent(mouseWheelArgs);
            };
        }

        /// <summary>
        /// 加载国际化字符表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Once merged, the keys in this translation table resolve as resources for this
            // control and its children.
            this.Resources.MergedDictionaries.Add(RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable);
        }

        /// <summary>
        /// Shared by every context menu of the tree; MapLayerRootMenu_Opened also calls it after
        /// setting its own check marks.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (System.Windows.Controls.ContextMenu)sender;
            if (menu.Name == "WebFeatureRootMenu")
            {
                // Relies on position 1 of the web feature root menu being the lock-all MenuItem.
                // Any other item there makes root null and the next line throws.
                var root = menu.Items[1] as System.Windows.Controls.MenuItem;
                root.IsChecked = true;
                // The item stays checked only if every root node is locked. For example, with
                // three roots and one unlocked it ends unchecked; with an empty list it stays
                // checked.
                foreach (var item in this.viewModel.WebFeatureNodeList)
                {
                    if (!item.IsLocked)
                    {
                        root.IsChecked = false;
                        break;
                    }
                }
            }
            // Each separator is collapsed unless a visible MenuItem lies both above and below it
            // before the next visible separator; otherwise it is made visible again, as the items
            // shown can change between openings.
            for (int i = 0; i < menu.Items.Count; i++)
            {
                if (menu.Items[i] is Separator)
                {
                    // Exists Visible items above and below the seperator.
                    bool upVisible = false;
                    // The scan skips non-Control items and hidden controls, and a visible
                    // separator ends it. A separator at index 0 therefore never finds anything
                    // above it and is collapsed.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (!(menu.Items[j] is System.Windows.Controls.Control control))
                            continue;
                        if (control.Visibility != Visibility.Visible)
                            continue;
                        if (control is Separator)
                            break;
                        if (control is System.Windows.Controls.MenuItem)
                        {
                            upVisible = true;
                            break;
                        }
                    }
                    bool lowVisible = false;
                    for (int j = i + 1; j < menu.Items.Count; j++)
                    {
                        if (!(menu.Items[j] is System.Windows.Controls.Control control))
                            continue;
                        if (control.Visibility != Visibility.Visible)
                            continue;
                        if (control is Separator)
                            break;
                        if (control is System.Windows.Controls.MenuItem)
                        {
                            lowVisible = true;
                            break;
                        }
                    }
                    // Separators are handled in order, and each result affects the scans that
                    // follow. For M, S1, S2, M: S1 collapses because S2 is still visible below it,
                    // then S2's upward scan skips the now hidden S1 and reaches M. So exactly one
                    // of the two stays visible.
                    if (!upVisible || !lowVisible)
                    {
                        (menu.Items[i] as Separator).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        (menu.Items[i] as Separator).Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Positions 2 and 3 of this menu must be the dynamic-all and visibility-all MenuItems.
        /// Each is checked only when every map node has that state, so an empty list checks both (0
        /// equals 0).
        /// </summary>
        private void MapLayerRootMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (System.Windows.Controls.ContextMenu)sender;
            var dynamicRootMenuItem = menu.Items[2] as System.Windows.Controls.MenuItem;
            var visibilityRootMenuItem = menu.Items[3] as System.Windows.Controls.MenuItem;

            int tempForDynamicCount = 0;
            int tempForVisibilityCount = 0;
            foreach (var item in this.viewModel.MapNodeList)
            {
                if (item.IsDynamic)
                    tempForDynamicCount++;
                // IsSelected is a nullable bool, and .Value throws InvalidOperationException if a
                // node's state is null. Each node must hold a definite value here.
                if (item.IsSelected.Value)
                    tempForVisibilityCount++;
            }
            if (tempForDynamicCount == this.viewModel.MapNodeList.Count)
            {
                dynamicRootMenuItem.IsChecked = true;
            }
            else
            {
                dynamicRootMenuItem.IsChecked = false;
            }

            if (tempForVisibilityCount == this.viewModel.MapNodeList.Count)
            {
                visibilityRootMenuItem.IsChecked = true;
            }
            else
            {
                visibilityRootMenuItem.IsChecked = false;
            }

            // Separator visibility is set last, after the check marks above.
            this.ContextMenu_Opened(sender, e);
        }

        /// <summary>
        /// Copies the item's IsChecked, as it stands when Click fires, to both the node and its
        /// JsonMapImageDetail, so the tree and the layer data agree. Every node must wrap a
        /// JsonMapImageDetail; otherwise detail is null and the assignment throws.
        /// </summary>
        private void DynamicAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            foreach (var node in this.viewModel.MapNodeList)
            {
                var detail = node.WrappedContent as JsonMapImageDetail;
                detail.Dynamic = node.IsDynamic = item.IsChecked;
            }
        }

        private void VisibilityAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            foreach (var node in this.viewModel.MapNodeList)
            {
                var layer = node.WrappedContent as JsonMapImageDetail;
                // The nullable flag is replaced by a definite value before SwitchVisibility is
                // called with the same value, so a node in the indeterminate state ends up checked
                // or unchecked.
                node.IsSelected = new bool?(item.IsChecked);
                this.viewModel.SwitchVisibility(layer, item.IsChecked);
            }
        }

        private void LockAllLayersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // RegisterDBObjectModifiedEvent(false) comes before any lock flag changes.
            // WebFeatureLayerLockStatusControl is called only after every root and child node
            // carries the new state.
            ArcGISCommand.RegisterDBObjectModifiedEvent(false);
            var item = sender as System.Windows.Controls.MenuItem;
            foreach (var rootNode in this.viewModel.WebFeatureNodeList)
            {
                rootNode.IsLocked = item.IsChecked;
                // Children follow their root, so after this loop ContextMenu_Opened sees every
                // root locked or every root unlocked.
                rootNode.Nodes.ForEach(childNode => childNode.IsLocked = item.IsChecked);
            }
            ArcGISCommand.WebFeatureLayerLockStatusControl(true, item.IsChecked, "");
        }

        private void TransparencyAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            // The item's Tag holds the transparency level as text. A Tag that is not an integer
            // string makes int.Parse throw before any layer changes.
            int transparency = int.Parse((string)item.Tag);
            foreach (var node in this.viewModel.MapNodeList)
            {
                var detail = node.WrappedContent as JsonMapImageDetail;
                TransparencyControl.AdjustTransparency(detail, transparency, false);
            }
        }

        /// <summary>
        /// Before the submenu shows, exactly the child whose Tag equals the layer's current
        /// Transparency is checked. For example, with Transparency 50 and child Tags "0", "50",
        /// "80", only "50" is checked. If no Tag matches, none is.
        /// </summary>
        private void TransparencyMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            // Here the node comes from the parent item's Tag, while TransparencyMenuItem_Click
            // reads it from the parent's DataContext.
            if (!(item.Tag is Node node))
                return;
            if (node.WrappedContent is JsonMapImageDetail detail)
            {
                for (int i = 0; i < item.Items.Count; i++)
                {
                    var child = item.Items[i] as System.Windows.Controls.MenuItem;
                    if (detail.Transparency == int.Parse((string)child.Tag))
                    {
                        child.IsChecked = true;
                    }
                    else
                    {
                        child.IsChecked = false;
                    }
                }
            }
        }

        private void TransparencyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            int number = int.Parse((string)item.Tag);
            var parent = (System.Windows.Controls.MenuItem)item.Parent;
            if (!(parent.DataContext is Node node))
                return;
            if (node.WrappedContent is JsonMapImageDetail detail)
            {
                TransparencyControl.AdjustTransparency(detail, number, false);
            }
            // Sibling items are not unchecked here. The SubmenuOpened handler sets the marks again
            // the next time the submenu opens.
            item.IsChecked = true;
        }

        private void SelectFeatures_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            if (!(item.Parent is System.Windows.Controls.MenuItem parent))
                return;
            if (!(parent.DataContext is Node node))
                return;
            if (!(node.WrappedContent is WebFeatureLayerInfo webFeatureLayerInfo))
                return;
            var selector = new WebFeatureSelector(webFeatureLayerInfo, null);
            // The action depends on the item's position under its parent: 0 selects all, 1 selects
            // objects, 2 opens the selector dialog. Any other position does nothing. Reordering
            // the menu items in XAML changes which action runs.
            switch (parent.Items.IndexOf(item))
            {
                case 0:
                    {
                        selector.SelectAllFromWebFeature(null);
                        break;
                    }
                case 1:
                    {
                        selector.SelectObjectsFromWebFeature(null);
                        break;
                    }
                case 2:
                    {
                        selector.ShowDialog();
                        break;
                    }
                default:
                    break;
            }
        }

        private void SelectFeaturesFromSubLayer_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            if (!(item.Parent is System.Windows.Controls.MenuItem parent))
                return;
            if (!(parent.DataContext is Node node))
                return;
            // Finds the parent layer by the node's FatherNodeName. If no root matches, layer is
            // null and the next line throws NullReferenceException.
            var layer = this.viewModel.WebFeatureNodeList.FirstOrDefault(p => p.NodeName == node.FatherNodeName);
            if (!(layer.WrappedContent is WebFeatureLayerInfo webFeatureLayerInfo))
                return;
            var selector = new WebFeatureSelector(webFeatureLayerInfo, null);
            // Builds a section key from the service and sub-layer names. For example, service
            // "Roads" with node "0" gives "ESRI_Roads_0". The whole-layer handler passes null
            // instead.
            var section = string.Format("ESRI_{0}_{1}", webFeatureLayerInfo.ServiceFullName, node.NodeName);
            switch (parent.Items.IndexOf(item))
            {
                case 0:
                    {
                        selector.SelectAllFromWebFeature(section);
                        break;
                    }
                case 1:
                    {
                        selector.SelectObjectsFromWebFeature(section);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Succeeds only for a Button whose DataContext is a Node wrapping a WebFeatureLayerInfo. A
        /// non-Button or a non-Node DataContext returns false with a fresh empty
        /// WebFeatureLayerInfo. A Node wrapping some other content returns false with the out value
        /// set to null.
        /// </summary>
        private bool GetWebFeatureInfo(object objSource, out WebFeatureLayerInfo webFeatureInfo)
        {
            webFeatureInfo = new WebFeatureLayerInfo();
            Node node = null;
            if (objSource is System.Windows.Controls.Button)
            {
                var btn = objSource as System.Windows.Controls.Button;
                if (btn == null || btn.DataContext == null || !(btn.DataContext is Node))
                    return false;
                node = btn.DataContext as Node;
            }
            if (node == null || node.WrappedContent == null)
                return false;
            webFeatureInfo = node.WrappedContent as WebFeatureLayerInfo;
            if (webFeatureInfo == null)
                return false;
            return true;
        }

        /// <summary>
        /// Implements right button selection actions to the tree view items
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the enclosing TreeViewItem and focuses it, so
            // the right-clicked node, not the previously focused one, has focus when the menu
            // opens. Marking the event handled stops further routing of the button press.
            var item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (item != null)
            {
                item.Focus();
                e.Handled = true;
            }
        }

        private DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches the exact runtime type, so subclasses of T are passed over. Reaching the
            // root returns null. VisualTreeHelper.GetParent throws InvalidOperationException for a
            // source that is neither Visual nor Visual3D.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }

        #region 输入绑定
        /// <summary>
        /// 可执行的输入绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands using this handler are always enabled.
            e.CanExecute = true;
        }

        /// <summary>
        /// 不可执行的输入绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandTodoCb_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands using this handler are always disabled, so their menu entries show but
            // cannot run.
            e.CanExecute = false;
        }
        #endregion
    }
}
