/*
 * Shows the attributes of the CAD entities in one web feature layer of the active drawing as a
 * grid, lets the user filter the rows by subtype, and zooms to the entities of the selected rows.
 * On load, the layer combo is filled from the per-drawing info dictionary, which is keyed by the
 * document's full path. Choosing a layer calls LoadData to rebuild AttrDt and then fills the
 * subtype combo. Choosing a subtype filters a copy of AttrDt. GetSelObjIds maps grid rows back to
 * ObjectIds through the handle column. Window position and size are restored on load and saved to
 * the local settings on close.
 */
using ArcGIS.CoordinateSystem;
using CADFramework;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Runtime;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Data;
using DataTable = System.Data.DataTable;
using GC = Gssoft.Gscad.Colors;
using OF = Gssoft.Gscad.Windows;

namespace ArcGIS.Forms
{
    /// <summary>
    /// AttributesTable.xaml 的交互逻辑
    /// </summary>
    public partial class AttributesTable : Window
    {
        /// <summary>
        /// Always holds the unfiltered rows of the current layer. LoadData rebuilds it in place, so
        /// a subtype filter always starts from the full set.
        /// </summary>
        public DataTable AttrDt { get; set; }
        private string m_szWebFeatureName;
        /// <summary>
        /// Subtype to preselect once. It is cleared after its first use, so later layer changes
        /// start on the empty entry.
        /// </summary>
        private string m_szSubType;
        public AttributesTable(string szWebFeatureName = "", string szSubType = "")
        {
            InitializeComponent();
            m_szWebFeatureName = szWebFeatureName;
            m_szSubType = szSubType;
            AttrDt = new DataTable();
            // Replaces the window's resources with the translation table of the current language
            // setting.
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        // 选择图层
        private void Cmb_currentLayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A drawing with no ArcGIS info leaves the grid as it was.
            if (!ArcGISCommand.ArcGISInfoDic.Keys.Contains(CadDocument.FullPath))
                return;

            // The grid is unbound while LoadData clears and rebuilds the columns and rows, and is
            // bound to the new view afterwards.
            dataGrd_Attributes.ItemsSource = null;

            LoadData(cmb_currentLayer.SelectedItem.ToString(), AttrDt);

            dataGrd_Attributes.ItemsSource = AttrDt.DefaultView;

            if (ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.Contains(cmb_currentLayer.SelectedItem.ToString()))
            {
                List<string> subTypes = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[cmb_currentLayer.SelectedItem.ToString()].ESRI_Subtypes.Keys.ToList();

                // The empty entry at index 0 means "no filter". The subtype handler shows the full
                // table for it.
                subTypes.Insert(0, "");

                cmb_subType.ItemsSource = subTypes;
                if (string.IsNullOrEmpty(m_szSubType))
                    cmb_subType.SelectedIndex = 0;
                else
                {
                    // Setting SelectedItem raises the subtype handler, so the preset filter
                    // applies at once. Clearing the field afterwards limits the preset to the
                    // first layer shown.
                    cmb_subType.SelectedItem = m_szSubType;
                    m_szSubType = "";
                }
            }

        }

        // 选择子类型
        private void Cmb_subType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the empty entry inserted on layer change, so the full unfiltered table is
            // shown again. Index -1 comes while the list is being replaced on a layer change.
            if (cmb_subType.SelectedIndex <= 0)
            {
                dataGrd_Attributes.ItemsSource = AttrDt.DefaultView;
                return;
            }

            // The layer's subtype field names the AttrDt column that the filter expression tests.
            string field = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[cmb_currentLayer.SelectedItem.ToString()].SubtypeField;

            if (cmb_subType.Items.Count == 0 || string.IsNullOrEmpty(field))
                return;
            // Single quotes are doubled for the Select expression. For example, subtype O'Neil
            // gives: field = 'O''Neil'.
            DataRow[] selectedRows = AttrDt.Select(field + " = '" + cmb_subType.SelectedItem.ToString().Replace("'", "''") + "'");
            // CopyToDataTable cannot build a table from an empty array, so no match gives an empty
            // clone with the same columns.
            DataTable tableSelect = selectedRows.Length > 0 ? selectedRows.CopyToDataTable() : AttrDt.Clone();

            dataGrd_Attributes.ItemsSource = tableSelect.DefaultView;
        }

        // 缩放到实体
        private void Btn_zoomToEntity_Click(object sender, RoutedEventArgs e)
        {
            if(dataGrd_Attributes.SelectedItems.Count == 0)
                return;

            // The grid's selected items are DataRowViews, which GetSelObjIds resolves to rows.
            WebFeatureSelector.ZoomToSelection(GetSelObjIds(dataGrd_Attributes.SelectedItems));
        }

        // 窗体加载
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved geometry is applied only if a previous close stored it.
            if (RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable != null)
            {
                Left = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Left;
                Top = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Top;
                Width = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Width;
                Height = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Height;
            }

            // Setting SelectedIndex or SelectedItem raises the layer handler, which loads the
            // table for that layer.
            cmb_currentLayer.ItemsSource = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.ToList();
            if (string.IsNullOrEmpty(m_szWebFeatureName))
                cmb_currentLayer.SelectedIndex = 0;
            else
                cmb_currentLayer.SelectedItem = m_szWebFeatureName;
        }

        // 关闭窗体
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A fresh WindowInformation is written on every close. It uses the rendered size
            // (ActualWidth/ActualHeight) and is saved to XML at once.
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable = new ArcGISLocalSetting.WindowInformation();
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Left = Left;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Top = Top;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Width = ActualWidth;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesTable.Height = ActualHeight;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.SaveToXml();
        }

        /// <summary>
        /// Returns without changes when the drawing or the layer is unknown. Otherwise it builds
        /// columns for the handle, the entity type, and each key of the layer's ESRI_ATTRIBUTES,
        /// then adds one row per OriginalIDs entry, in order.
        /// </summary>
        public static void LoadData(string szCurrentLayer, DataTable dt)
        {
            if (!ArcGISCommand.ArcGISInfoDic.Keys.Contains(CadDocument.FullPath) ||
                !ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.Contains(szCurrentLayer))
                return;

            #region 构建表头
            // Rows and columns are both cleared, so a table from another layer can be reused.
            dt.Clear();
            dt.Columns.Clear();
            dt.Columns.Add(ArcGISCommand.TableHeaderFixed.EntityHandle.ToString());
            dt.Columns.Add(ArcGISCommand.TableHeaderFixed.EntityType.ToString());
            ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[szCurrentLayer].ESRI_ATTRIBUTES.Keys.ToList().ForEach(field =>
            {
                dt.Columns.Add(field);
            });

            #endregion

            #region 构建表格内容

            using (Transaction trans = Cad.StartTransaction)
            {
                ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[szCurrentLayer].OriginalIDs.ForEach(obj =>
                {
                    // The first element of each OriginalIDs entry is the entity's ObjectId. It is
                    // opened read-only in the shared transaction.
                    var fEntity = trans.GetObject((ObjectId)obj[0], OpenMode.ForRead);

                    // 添加每行的实体句柄
                    DataRow dr = dt.NewRow();

                    dr[ArcGISCommand.TableHeaderFixed.EntityHandle.ToString()] = fEntity.Handle.ToString();
                    // The DXF class name is stored as the type. GetSelObjIds compares it with the
                    // group class name.
                    dr[ArcGISCommand.TableHeaderFixed.EntityType.ToString()] = fEntity.GetRXClass().DxfName;

                    // 读取该实体附加在扩展字典的信息
                    if (fEntity.ExtensionDictionary != ObjectId.Null)
                    {
                        var fEntityExtDic = trans.GetObject(fEntity.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;

                        // Entities with no extension dictionary, or no ESRI_ATTRIBUTES entry, keep
                        // empty attribute cells.
                        if (fEntityExtDic.Contains(ArcGISCommand.ArcGISDicKey.ESRI_ATTRIBUTES.ToString()))
                        {
                            foreach (DBDictionaryEntry kvp in trans.GetObject((ObjectId)fEntityExtDic[ArcGISCommand.ArcGISDicKey.ESRI_ATTRIBUTES.ToString()], OpenMode.ForRead) as DBDictionary)
                            {
                                // For a polyline, a "layer" attribute (matched in any case) shows
                                // the entity's current CAD layer instead of the stored value.
                                if (kvp.Key.ToLower() == "layer" && fEntity is Polyline)
                                {
                                    dr[kvp.Key] = (fEntity as Polyline).Layer;
                                }
                                else
                                {
                                    var xRecord = trans.GetObject(kvp.Value, OpenMode.ForRead) as Xrecord;
                                    // Only the first typed value of each Xrecord is shown. Each
                                    // stored key must be one of the columns added above, since the
                                    // row indexer needs an existing column.
                                    dr[kvp.Key] = xRecord.Data.AsArray()[0].Value;
                                }
                            }
                        }
                    }

                    dt.Rows.Add(dr);
                });
            }
            #endregion
        }

        /// <summary>
        /// 根据属性表编号获取实体的ObjectId
        /// </summary>
        public static List<ObjectId> GetSelObjIds<T>(T dataRowCollection) where T : class, IEnumerable
        {
            // Takes DataRows or DataRowViews. Rows whose entity is a group contribute all of the
            // group's entity ids instead of the group's own id.
            List<ObjectId> objIds = new List<ObjectId>();
            using (Transaction trans = Cad.StartTransaction)
            {
                foreach (object selRow in dataRowCollection)
                {
                    DataRow selRowView;
                    if (selRow is DataRow)
                    {
                        selRowView = selRow as DataRow;

                    }
                    else if (selRow is DataRowView)
                    {
                        selRowView = (selRow as DataRowView).Row;
                    }
                    else
                    {
                        // Any other item type ends the method with null, discarding ids already
                        // collected.
                        return null;
                    }

                    ObjectId objId = Cad.HandleToObjectId(selRowView[ArcGISCommand.TableHeaderFixed.EntityHandle.ToString()].ToString());
                    // Rows whose handle yields ObjectId.Null are skipped.
                    if (objId != ObjectId.Null)
                    {
                        // The Group class gives its DXF name, so it can be compared with the
                        // type column written by LoadData.
                        if (selRowView[ArcGISCommand.TableHeaderFixed.EntityType.ToString()].ToString() == RXObject.GetClass(typeof(Group)).DxfName)
                        {
                            var group = trans.GetObject(objId, OpenMode.ForRead) as Group;
                            objIds.AddRange(group.GetAllEntityIds());
                        }
                        else
                        {
                            objIds.Add(objId);
                        }
                    }
                }
                trans.Commit();
            }

            return objIds;
        }
    }
}
