/*
 * Node is an observable tree item for the side content palette: each node wraps a source object,
 * has a name, a parent name and child nodes, and raises PropertyChanged when its selected, locked,
 * dynamic or identify flag changes through the property. Static methods turn map image details,
 * web feature layer infos and document feature infos into root nodes and append them to three
 * shared collections. These collections are the ones held by the palette's view model, read once
 * when the type is first used, so additions and ClearContentPalette change what that view model
 * exposes. The palette control must already have a ContentDisplayControlViewModel as its
 * DataContext before any static member runs; otherwise the static initializer throws.
 */
using ArcGIS.UserControls;
using ArcGIS.WorldMapImage;
using ArcGIS.WebFeature;
using ArcGIS.DocumentFeature;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace ArcGIS.UserControls
{
    public class Node : INotifyPropertyChanged
    {
        /// <summary>
        /// Root nodes keep the default empty parent name, and child nodes receive their parent's
        /// NodeName here.
        /// </summary>
        public Node(string szFatherNodeName = "")
        {
            IsSelected = false;
            Nodes = new List<Node>();
            FatherNodeName = szFatherNodeName;
        }
        public string NodeName { get; set; }
        public string FatherNodeName { get; set; }
        public object WrappedContent { get; set; }
        public List<Node> Nodes { get; set; }//子节点

        /// <summary>
        /// Nullable, so besides true and false the selection can also hold null.
        /// </summary>
        bool? isSelected = false;
        public bool? IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Nodes start locked and dynamic until a builder below overrides them.
        /// </summary>
        bool isLocked = true;
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        bool isDynamic = true;
        public bool IsDynamic
        {
            get { return isDynamic; }
            set
            {
                isDynamic = value;
                OnPropertyChanged("IsDynamic");
            }
        }

        bool isSupportIdentify = false;
        public bool IsSupportIdentify
        {
            get { return isSupportIdentify; }
            set
            {
                isSupportIdentify = value;
                OnPropertyChanged("IsSupportIdentify");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is attached; each setter passes its own property
        /// name.
        /// </summary>
        protected internal virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 清空侧边栏节点列表
        /// </summary>
        public static void ClearContentPalette()
        {
            //清空图层目录
            if (mapNodeList != null)
                mapNodeList.Clear();
            //清空要素目录
            if (webFeatureNodeList != null)
                webFeatureNodeList.Clear();
            //清空专题图目录
            if (docFeatureNodeList != null)
                docFeatureNodeList.Clear();
        }
        /// <summary>
        /// 向mapNodeList集合中增加地图内容项
        /// </summary>
        /// <param name="mapDetailList">json格式地图服务内容集合</param>
        public static void AddMapToList(List<JsonMapImageDetail> mapDetailList)
        {
            mapDetailList.ForEach(mapDetail =>
            {
                Node node = new Node();
                node.NodeName = mapDetail.Name;//名称
                node.WrappedContent = mapDetail;//json地图对象
                // Writes the backing fields directly, so no PropertyChanged is raised; on a
                // freshly created node no handler is attached yet.
                node.isDynamic = mapDetail.Dynamic;//是否动态
                node.isSelected = mapDetail.Visible;//是否可见
                node.IsSupportIdentify = mapDetail.IsSupportIdentify;
                //向子节点集合添加内容
                foreach (JsonSubLayers subLayer in mapDetail.SubLayers)
                {
                    // Sublayer nodes carry only a name; their wrapped content and flags stay at
                    // the defaults.
                    Node mapNode = new Node(node.NodeName);
                    mapNode.NodeName = subLayer.Name;//名称
                    node.Nodes.Add(mapNode);
                }
                mapNodeList.Add(node);
            });
        }
        //向webFeatureNodeList集合中增加矢量要素内容项
        public static void AddWebFeatureToList(List<WebFeatureLayerInfo> webFeatureInfoList)
        {
            webFeatureInfoList.ForEach(webFeatureInfo =>
            {
                // Starts true so the parent counts as locked unless some child turns out to be
                // unlocked.
                bool bIsLock = true;
                Node node = new Node();
                node.NodeName = webFeatureInfo.ServiceFullName;
                node.WrappedContent = webFeatureInfo;
                //向子节点集合添加内容
                foreach (string key in webFeatureInfo.ESRI_Subtypes.Keys)
                {
                    // Builds the lock lookup name from the service and subtype, e.g. service
                    // "Roads" with key "Main" gives "ESRI_Roads_Main".
                    string szLayerName = string.Format("ESRI_{0}_{1}", webFeatureInfo.ServiceFullName, key);
                    Node featureNode = new Node(node.NodeName);
                    featureNode.NodeName = key;//子节点名称
                    //子节点图层是否被锁定
                    featureNode.IsLocked = ArcGISCommand.GetLayerLockStatus(szLayerName);
                    if (featureNode.IsLocked == false)
                        bIsLock = false;

                    node.Nodes.Add(featureNode);
                }
                // With no subtypes the loop adds no children, so the lock state is read for the
                // whole service as "ESRI_{service}". Otherwise the parent is locked only if every
                // child is: children locked true and false give a parent with IsLocked false.
                if (webFeatureInfo.ESRI_Subtypes.Count == 0)
                    node.IsLocked = ArcGISCommand.GetLayerLockStatus(string.Format("ESRI_{0}", webFeatureInfo.ServiceFullName));
                else//主节点是否锁定，由子节点的锁定状态决定，若子节点都锁定，那么主节点的锁定状态为true
                    node.IsLocked = bIsLock;
                webFeatureNodeList.Add(node);//将node加入到webFeatureNodeList节点集合中 
            });
        }
        /// <summary>
        /// 向docFeatureNodeList集合中增加专题图内容项
        /// </summary>
        public static void AddDocumentFeatureToList(List<DocumentFeatureInformation> docFeatureInfoList)
        {
            // Document feature nodes get no children.
            docFeatureInfoList.ForEach(docFeatureInfo =>
            {
                Node node = new Node();
                node.NodeName = docFeatureInfo.DocFeatureName;
                node.WrappedContent = docFeatureInfo;
                docFeatureNodeList.Add(node);//将node加入到docFeatureNodeList节点集合中
            });
        }
        /// <summary>
        /// 获取要素目录节点内容集合
        /// </summary>
        public static ObservableCollection<Node> GetPaletteWebFeatureNodes()
        {
            // Returns the view model's own collection, so the caller sees later additions and
            // clears.
            return webFeatureNodeList;
        }

        /// <summary>
        /// Static field initializers run in textual order, so viewModel must stay above the three
        /// collection fields that read from it.
        /// </summary>
        static ContentDisplayControlViewModel viewModel = ArcGISCommand.ContentPalette.control.Ctrl.DataContext as ContentDisplayControlViewModel;
        //非静态变量只能在类实例化后才能使用，所以这必须声明为静态变量
        static ObservableCollection<Node> mapNodeList = viewModel.MapNodeList;
        static ObservableCollection<Node> webFeatureNodeList = viewModel.WebFeatureNodeList;
        static ObservableCollection<Node> docFeatureNodeList = viewModel.DocFeatureNodeList;
    }
}
