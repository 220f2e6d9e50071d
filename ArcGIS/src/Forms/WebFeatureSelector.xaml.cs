/*
 * A WPF window where the user writes a DataTable filter expression over a web feature layer's
 * attribute table and selects the matching drawing entities. Field names, unique values and
 * operator captions are inserted at the caret of the expression box. Verify evaluates the
 * expression and caches the matching rows in filteredData; any expression edit or layer change
 * clears that cache, so Apply either reuses the rows or evaluates again. Apply maps the rows to
 * object ids, merges them with the current implied selection and zooms to the result. The window's
 * position and size are restored on load and saved on close.
 */
using ArcGIS.Common;
using ArcGIS.WebFeature;
using CADFramework;
using CADFramework.Common;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Windows;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArcGIS.Forms
{
    /// <summary>
    /// Interaction logic for WebFeatureSelector.xaml
    /// </summary>
    public partial class WebFeatureSelector : Window
    {
        /// <summary>
        /// Column names of attrDt, bound to the field list and rebuilt by LoadAttrField.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> attrFields = new System.Collections.ObjectModel.ObservableCollection<string>();
        /// <summary>
        /// Distinct values of the selected field, bound to the value list. They are cleared
        /// whenever the field selection changes.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<object> uniqueValues = new System.Collections.ObjectModel.ObservableCollection<object>();
        private DataTable attrDt;
        /// <summary>
        /// Rows matched by the last successful evaluation. Null means Apply must evaluate the
        /// expression again.
        /// </summary>
        private DataRow[] filteredData;

        public WebFeatureSelector(WebFeatureLayerInfo webFeature, DataTable dt = null)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable);
            var webFeatureList = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Values.ToList();
            cmb_WebFeatureLst.ItemsSource = webFeatureList;
            cmb_WebFeatureLst.SelectedItem = webFeature;
            // A caller that already holds the table passes it in to skip reloading from the
            // service.
            if (dt == null)
            {
                attrDt = new DataTable();
                AttributesTable.LoadData(webFeature.ServiceFullName, attrDt);
            }
            else
            {
                attrDt = dt;
            }
            LoadAttrField();
            lst_AttField.ItemsSource = attrFields;
            lst_AttValue.ItemsSource = uniqueValues;
        }

        private void Cmb_WebFeatureLst_ComboBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            // Returns early when the item raising the event holds the layer that is already
            // selected, so choosing it again does not reload the table.
            if (cmb_WebFeatureLst.SelectedItem == ((ComboBoxItem)sender).Content)
                return;
            AttributesTable.LoadData(((WebFeatureLayerInfo)((ComboBoxItem)sender).Content).ServiceFullName, attrDt);
            // Rows from a Verify on the previous layer are dropped, so Apply queries the new one.
            filteredData = null;
            //重新加载字段
            LoadAttrField();
        }

        private void Operator_Button_Click(object sender, RoutedEventArgs e)
        {
            // Captions are padded on both sides, so AND is inserted as " AND ".
            InsertExpression($" {((Button)sender).Content} ");
        }

        private void Lst_AttField_ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InsertExpression(((ListBoxItem)sender).Content + " ");
        }

        private void Lst_AttValue_ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Values always go in as quoted literals. For example, 12 becomes '12', and DataTable
            // converts it to the column type when it compares. Quotes are doubled, so O'Brien
            // becomes 'O''Brien'.
            InsertExpression($"'{((ListBoxItem)sender).Content?.ToString().Replace("'", "''")}'");
        }

        private void Btn_GetUniqueValue_Click(object sender, RoutedEventArgs e)
        {
            //获取该字段下的唯一值
            if (lst_AttField.SelectedItem == null)
                return;
            var field = lst_AttField.SelectedItem.ToString();
            // Field<object> yields null for DBNull. The HashSet removes duplicates by Equals, so 1
            // and "1" both stay. For example, 3, 1, 3, null gives null, 1, 3.
            var uniqueVal = attrDt.AsEnumerable().Select(c => c.Field<object>(field)).ToHashSet().OrderBy(item => item).ToList(); // 查询结果会去重
            uniqueValues.Clear();
            uniqueVal.ForEach(value => uniqueValues.Add(value));
        }

        private void Lst_AttField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            uniqueValues?.Clear();
        }

        private void Txt_GoTo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_GoTo.Text))
                return;
            // Matches on each value's string form by prefix and selects the first hit in sorted
            // order. The exact-match check below overrides it only when a string value equals the
            // typed text.
            var uniqueVal = uniqueValues.Where(value => (value?.ToString() ?? string.Empty).StartsWith(txt_GoTo.Text)).ToList();
            if (uniqueVal.Count == 0)
                return;
            lst_AttValue.SelectedItem = uniqueVal[0];
            if (((System.Collections.ObjectModel.ObservableCollection<object>)lst_AttValue.ItemsSource).Contains(txt_GoTo.Text))
            {
                lst_AttValue.SelectedItem = txt_GoTo.Text;
            }
        }

        private void Txt_InputExpression_TextChanged(object sender, TextChangedEventArgs e)
        {
            //清除存储数据,使得重新应用表达式
            if (filteredData != null)
            {
                // Any edit, including one made by InsertExpression, discards the cached rows.
                filteredData = null;
            }
        }

        private void Btn_Verify_Click(object sender, RoutedEventArgs e)
        {
            if (TryComputeExp())
            {
                MessageBox.Show(RxEntryPoint<ArcGISLocalSetting>.L("Expression verified"));
            }
        }

        private void Btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Rows cached by Verify are reused. Otherwise the expression is evaluated, and on
            // success filteredData is no longer null.
            if (filteredData == null && !TryComputeExp())
                return;
            if (filteredData.Count() == 0)
            {
                MessageBox.Show(RxEntryPoint<ArcGISLocalSetting>.L("No entities found"));
                return;
            }
            var objIdArr = AttributesTable.GetSelObjIds(filteredData);
            if (objIdArr == null)
                return;
            SelectionSet selSet = null;
            // An implied selection exists only if the user selected entities before running;
            // otherwise selSet stays null.
            PromptSelectionResult result = Cad.Editor.SelectImplied();
            if (result.Status == PromptStatus.OK)
            {
                selSet = result.Value;
            }
            // The combo's item order must follow MergeMethod's order. An index matching no case
            // acts as a new selection. With current {A,B} and matches {B,C}, adding gives {A,B,C},
            // removing gives {A}, and selecting from gives {B}.
            switch ((MergeMethod)cmb_Method.SelectedIndex)
            {
                case MergeMethod.CreateNewSelection:
                    ZoomToSelection(objIdArr);
                    break;

                case MergeMethod.AddToCurrentSelection:
                    if (selSet != null)
                        ZoomToSelection(selSet.GetObjectIds().Union(objIdArr));
                    else
                        ZoomToSelection(objIdArr);
                    break;

                case MergeMethod.RemoveFromcurrentSelection:
                    if (selSet != null)
                    {
                        // Removing or intersecting with no current selection does nothing. An
                        // empty result clears the implied selection inside ZoomToSelection.
                        ZoomToSelection(selSet.GetObjectIds().Except(objIdArr));
                    }
                    break;

                case MergeMethod.SelectFromCurrentSelection:
                    if (selSet != null)
                    {
                        ZoomToSelection(selSet.GetObjectIds().Intersect(objIdArr));
                    }
                    break;

                default:
                    ZoomToSelection(objIdArr);
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector != null)
            {
                this.Top = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector.Top;
                this.Left = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector.Left;
                this.Width = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector.Width;
                this.Height = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector.Height;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The geometry is saved to settings on every close, ready for Window_Loaded next time.
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_WebFeatureSelector = new ArcGISLocalSetting.WindowInformation()
            {
                Top = this.Top,
                Left = this.Left,
                Width = this.Width,
                Height = this.Height
            };
            RxEntryPoint<ArcGISLocalSetting>.localSetting.SaveToXml();
        }

        /// <summary>
        /// 缩放到实体
        /// </summary>
        /// <param name="selObjIdList"></param>
        public static void ZoomToSelection(IEnumerable<ObjectId> selObjIdList)
        {
            // PICKSTYLE is forced to 1 while selecting. The finally block restores the user's
            // value even on early return or error.
            int pickStyle = Convert.ToInt32(Cad.SysVar["PICKSTYLE"]);
            Cad.SysVar["PICKSTYLE"] = 1;
            try
            {
                // Count() and the ToArray call below each enumerate the sequence, so a lazy Union
                // or Except is evaluated again.
                if (selObjIdList == null || selObjIdList.Count() == 0)
                {
                    Cad.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
                    return;
                }
                Extents3d? extents = null;
                using (var tr = Cad.StartTransaction)
                {
                    foreach (var id in selObjIdList)
                    {
                        // Ids that do not open as an Entity add nothing to the extents. The box
                        // starts at the first entity's, so the origin is not taken in.
                        if (tr.GetObject(id, OpenMode.ForRead) is Entity ent && !ent.IsNull)
                        {
                            extents = extents.Union(ent.GeometricExtents);
                        }
                    }

                    tr.Commit();
                }
                Extents3d zoomExtents = extents.GetValueOrDefault();
                CadHelper.ZoomToView(new BoundingBox(zoomExtents.MinPoint.X, zoomExtents.MinPoint.Y, zoomExtents.MaxPoint.X, zoomExtents.MaxPoint.Y));
                // Errors from zooming or selecting are silently ignored by the catch.
                Cad.Editor.SetImpliedSelection(selObjIdList.ToArray());
            }
            catch (Exception) { }
            finally
            {
                Cad.SysVar["PICKSTYLE"] = pickStyle;
            }
        }

        /// <summary>
        /// 选择WebFeature内的全部实体
        /// </summary>
        /// <param name="layerName">要选择的图层</param>
        public void SelectAllFromWebFeature(string layerName = null)
        {
            List<ObjectId> selObjIdList;
            if (string.IsNullOrEmpty(layerName))
            {
                selObjIdList = AttributesTable.GetSelObjIds(attrDt.Rows);
            }
            else
            {
                // Apostrophes are doubled for the filter literal, so O'Neil becomes layer =
                // 'O''Neil'.
                selObjIdList = AttributesTable.GetSelObjIds(attrDt.Select($"layer = '{layerName.Replace("'", "''")}'"));
            }
            SelectObjects(selObjIdList.ToArray());
        }

        /// <summary>
        /// 按WebFeature的图层中来选择实体
        /// </summary>
        /// <param name="layerName">要选择的图层</param>
        public void SelectObjectsFromWebFeature(string layerName = null)
        {
            // The implied selection is cleared first, so only the user's pick is selected
            // afterwards.
            Cad.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
            PromptSelectionResult promptSelectionResult;
            List<TypedValue> tvs = new List<TypedValue>();

            using (Transaction transaction = Cad.StartTransaction)
            {
                if (transaction.GetObject(Cad.Database.LayerTableId, OpenMode.ForRead) is LayerTable layerTable)
                {
                    if (string.IsNullOrEmpty(layerName))
                    {
                        // Only distinct layer names that exist in the drawing become filter
                        // conditions.
                        foreach (var item in attrDt.AsEnumerable().Select(row => row.Field<string>("layer")).ToHashSet())
                        {
                            if (layerTable.Has(item))
                                tvs.Add(new TypedValue((int)DxfCode.LayerName, item));
                        }
                    }
                    else
                    {
                        if (layerTable.Has(layerName))
                            tvs.Add(new TypedValue((int)DxfCode.LayerName, layerName));
                    }
                }
                transaction.Commit();
            }
            if (tvs.Count > 0)
            {
                if (tvs.Count > 1)
                {
                    //多个图层条件需要用"<or"和"or>"包围
                    tvs.Insert(0, new TypedValue((int)DxfCode.Operator, "<or"));
                    tvs.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }
                SelectionFilter selectionFilter = new SelectionFilter(tvs.ToArray());
                promptSelectionResult = Cad.Editor.GetSelection(selectionFilter);
            }
            else
            {
                // When no matching layer exists, the prompt runs unfiltered and any entity can be
                // picked.
                promptSelectionResult = Cad.Editor.GetSelection();
            }
            if (promptSelectionResult.Status != PromptStatus.OK)
                return;
            SelectObjects(promptSelectionResult.Value.GetObjectIds());
        }

        private void SelectObjects(ObjectId[] selectedObjects)
        {
            int pickStyle = Convert.ToInt32(Cad.SysVar["PICKSTYLE"]);
            Cad.SysVar["PICKSTYLE"] = 1;
            // PICKSTYLE is 1 only while the selection is set, then returns to the user's value.
            Cad.Editor.SetImpliedSelection(selectedObjects);
            Cad.SysVar["PICKSTYLE"] = pickStyle;
        }

        private bool TryComputeExp()
        {
            //尝试执行表达式
            try
            {
                // An empty expression returns every row. Syntax and evaluation errors, such as an
                // unknown field or a type mismatch, are reported, while other failures return false
                // without a message.
                filteredData = attrDt.Select(txt_InputExpression.Text);
            }
            catch (InvalidExpressionException ex)
            {
                // The message shows DataTable's own explanation under the localized title.
                MessageBox.Show($"{RxEntryPoint<ArcGISLocalSetting>.L("Expression failed verification")}\n{ex.Message}");
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void LoadAttrField()
        {
            attrFields.Clear();
            //获取列名
            foreach (DataColumn column in attrDt.Columns)
            {
                // Fields are listed in column order, matching the attribute table.
                attrFields.Add(column.ColumnName);
            }
        }

        //将文本插入到表达式的光标位置
        private void InsertExpression(string insertStr)
        {
            // Any selected text is kept; the insert goes in at SelectionStart.
            var index = txt_InputExpression.SelectionStart;
            txt_InputExpression.Text = txt_InputExpression.Text.Insert(index, insertStr);
            // The caret moves past the insert. For example, "a = " with the caret at 4 plus "'x'"
            // gives "a = 'x'" with the caret at 7.
            txt_InputExpression.SelectionStart = index + insertStr.Length;
        }
    }
}
