/*
 * Dialog that lets the user pick one entry from ArcGISCommand's coordinate system lists, narrowed
 * by type, unit and class combo boxes and by a search text. Combo changes refilter at once through
 * GetFilteredCoordinateSystem. A text change instead starts a two-second timer, and its tick
 * filters once and stops the timer. RefreshCoordinateListView fills the list tab straight away but
 * fills the detail tab only when that tab is checked; otherwise m_IsDataChanged is set so
 * Rbtn_detail_Checked builds it later. A button click or a double-click on either tab stores the
 * chosen system in CrdnSystem and closes with DialogResult true.
 */
using ArcGIS.CoordinateSystem;
using ArcGIS.UserControls;
using CADFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArcGIS.Forms
{
    /// <summary>
    /// CoordinateSystemSelector.xaml 的交互逻辑
    /// </summary>
    public partial class CoordinateSystemSelector : Window
    {
        #region members
        /// <summary>
        /// Items source of the list tab, holding one display control and then a Separator per
        /// system, so n systems give 2n rows.
        /// </summary>
        private ObservableCollection<object> m_crdnListCol;
        private ObservableCollection<object> m_crdnDetailCol;
        /// <summary>
        /// Unit- and class-filtered list without the search text applied, so the timer can reapply
        /// only the search. Init seeds it with the projected list.
        /// </summary>
        private List<XmlCoordinateSystem> m_crdnTempList;
        /// <summary>
        /// Systems currently shown, kept so the detail tab can be built later from the same data.
        /// </summary>
        private List<XmlCoordinateSystem> m_filteredList;
        /// <summary>
        /// True when the list changed while the detail tab was not checked, meaning the detail
        /// collection is stale and empty.
        /// </summary>
        private bool m_IsDataChanged;
        /// <summary>
        /// Stays false until Init has created the collections, because setting the combos'
        /// SelectedIndex inside Init raises SelectionChanged first.
        /// </summary>
        private bool m_canFilter;
        private System.Windows.Threading.DispatcherTimer m_timer;
        #endregion

        public XmlCoordinateSystem CrdnSystem { get; set; }

        public CoordinateSystemSelector()
        {
            InitializeComponent();
            Init();
            m_timer = new System.Windows.Threading.DispatcherTimer();
            // Text edits are applied only when the timer ticks, two seconds after it is started.
            m_timer.Interval = TimeSpan.FromSeconds(2);
            m_timer.Tick += M_timer_Tick;   // 执行的时间函数
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        #region UI事件
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_setCoordinate_Click(object sender, RoutedEventArgs e)
        {
            SetCoordinate();
        }

        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            txt_searchContent.Text = "";
        }

        /// <summary>
        /// combobox选择改变事件
        /// </summary>
        private void ComboBox_CommonProcess_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_canFilter)
                return;
            List<XmlCoordinateSystem> filteredCrdnList = new List<XmlCoordinateSystem>();
            GetFilteredCoordinateSystem(out filteredCrdnList);
            RefreshCoordinateListView(filteredCrdnList);
        }

        private void Txt_searchContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_timer.Start();
        }

        /// <summary>
        /// 时间1达成执行的函数
        /// </summary>
        private void M_timer_Tick(object sender, EventArgs e)
        {
            if (!m_canFilter)
                return;
            List<XmlCoordinateSystem> filteredCrdnList = new List<XmlCoordinateSystem>();
            // An empty search rebuilds from the combos, which also resets m_crdnTempList.
            // Otherwise only the search text is applied, to a copy of the cached combo result.
            if (string.IsNullOrEmpty(txt_searchContent.Text))
                GetFilteredCoordinateSystem(out filteredCrdnList);
            else
            {
                filteredCrdnList.AddRange(m_crdnTempList);
                FilterCrdnByCondition(ref filteredCrdnList, FilterKey.SearchKey);
            }
            RefreshCoordinateListView(filteredCrdnList);
            // Stopping here makes each start of the timer produce a single refilter.
            m_timer.Stop();
        }

        private void LstView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetCoordinate();
        }

        /// <summary>
        /// 详细标签被选中事件
        /// </summary>
        private void Rbtn_detail_Checked(object sender, RoutedEventArgs e)
        {
            // Detail controls are built only on the first check after a data change, and are added
            // later on the dispatcher.
            if (m_IsDataChanged)
            {
                lstView_coordinateList.Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_filteredList.ForEach(crdn =>
                    {
                        m_crdnDetailCol.Add(new CoordinateDetailDisplayControl(crdn));
                        m_crdnDetailCol.Add(new Separator());
                    });
                }));
                m_IsDataChanged = false;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first display shows the projected list, which matches the type index 1 that Init
            // selects.
            RefreshCoordinateListView(ArcGISCommand.ProjectedCoordinate);
        }
        #endregion

        #region privatemethod
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            List<string> unitList = new List<string>();
            List<string> classList = new List<string>();
            // "All" sits at index 0 of each list, so GetFilteredCoordinateSystem treats
            // SelectedIndex 0 as no filter.
            unitList.Add(RxEntryPoint<ArcGISLocalSetting>.L("All"));
            classList.Add(RxEntryPoint<ArcGISLocalSetting>.L("All"));
            // Units and classes are gathered from the full list without duplicates, in first-seen
            // order.
            ArcGISCommand.CoordinateList.ForEach(crdn =>
            {
                if (!unitList.Contains(crdn.CoordinateUnits))
                    unitList.Add(crdn.CoordinateUnits);
                if (!classList.Contains(crdn.Class))
                    classList.Add(crdn.Class);
            });

            cmb_type.Items.Add(RxEntryPoint<ArcGISLocalSetting>.L("All"));
            // The order here is fixed: indexes 0, 1 and 2 map to the all, projected and geographic
            // lists in GetFilteredCoordinateSystem's switch.
            cmb_type.Items.Add(RxEntryPoint<ArcGISLocalSetting>.L("Projected")); // 投影
            cmb_type.Items.Add(RxEntryPoint<ArcGISLocalSetting>.L("Geograpic")); // 地理
            cmb_unit.ItemsSource = unitList;
            cmb_class.ItemsSource = classList;
            cmb_type.SelectedIndex = 1;
            cmb_unit.SelectedIndex = 0;
            cmb_class.SelectedIndex = 0;
            m_crdnListCol = new ObservableCollection<object>();
            m_crdnDetailCol = new ObservableCollection<object>();
            m_filteredList = new List<XmlCoordinateSystem>();

            lstView_coordinateList.ItemsSource = m_crdnListCol;
            lstView_coordinateDetail.ItemsSource = m_crdnDetailCol;
            lstView_coordinateList.MouseDoubleClick += LstView_MouseDoubleClick;
            lstView_coordinateDetail.MouseDoubleClick += LstView_MouseDoubleClick;
            m_crdnTempList = new List<XmlCoordinateSystem>();
            // Matches the default type selection, so a search before any combo change filters the
            // projected systems.
            m_crdnTempList.AddRange(ArcGISCommand.ProjectedCoordinate);
            m_canFilter = true;
        }

        /// <summary>
        /// 刷新坐标系界面列表
        /// </summary>
        /// <param name="filteredCrdnList"></param>
        private void RefreshCoordinateListView(List<XmlCoordinateSystem> filteredCrdnList)
        {
            m_crdnListCol.Clear();
            m_crdnDetailCol.Clear();
            m_filteredList.Clear();
            // Zero is handled apart because the "###,###" format turns 0 into an empty string. For
            // example, 1234 shows as "(1,234)", with the group separator taken from the current
            // culture.
            lbl_count.Content = filteredCrdnList.Count == 0 ? "(0)" : "(" + filteredCrdnList.Count.ToString("###,###") + ")";
            if (filteredCrdnList.Count == 0)
                return;

            // Rows are added later on the dispatcher after this method returns, each system
            // followed by a Separator.
            lstView_coordinateList.Dispatcher.BeginInvoke(new Action(() =>
            {
                filteredCrdnList.ForEach(crdn =>
                {
                    m_crdnListCol.Add(new CoordinateDisplayControl(crdn));
                    m_crdnListCol.Add(new Separator());
                });
            }));

            // Copies the entries, so m_filteredList never aliases one of ArcGISCommand's lists.
            m_filteredList.AddRange(filteredCrdnList);
            // When the detail tab is hidden, its controls are deferred by flagging the data as
            // changed.
            if (!(bool)rbtn_detail.IsChecked)
                m_IsDataChanged = true;
            else
            {
                lstView_coordinateList.Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_filteredList.ForEach(crdn =>
                    {
                        m_crdnDetailCol.Add(new CoordinateDetailDisplayControl(crdn));
                        m_crdnDetailCol.Add(new Separator());
                    });
                }));
            }
        }

        /// <summary>
        /// 设置坐标系
        /// </summary>
        private void SetCoordinate()
        {
            // Both list views persist in hidden tabs, so only the one for the checked radio button
            // is tested. A selected separator row counts as no selection.
            if (((bool)rbtn_list.IsChecked && !(lstView_coordinateList.SelectedItem is CoordinateDisplayControl)) || ((bool)rbtn_detail.IsChecked && !(lstView_coordinateDetail.SelectedItem is CoordinateDetailDisplayControl)))
            {
                MessageBox.Show(RxEntryPoint<ArcGISLocalSetting>.L("Please Select a Coordinate System!"), RxEntryPoint<ArcGISLocalSetting>.L("Alert"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            CrdnSystem = (bool)rbtn_list.IsChecked ? (lstView_coordinateList.SelectedItem as CoordinateDisplayControl).CoordinateSystem : (lstView_coordinateDetail.SelectedItem as CoordinateDetailDisplayControl).CoordinateSystem;
            
            // The caller reads CrdnSystem only when the dialog returns true. Cancel leaves it
            // unset.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 获取过滤后的坐标系列表
        /// </summary>
        /// <param name="filteredCrdnList">过滤后的坐标系列表</param>
        private void GetFilteredCoordinateSystem(out List<XmlCoordinateSystem> filteredCrdnList)
        {
            // A type index outside 0 to 2, such as -1, leaves this empty list, so nothing matches.
            filteredCrdnList = new List<XmlCoordinateSystem>();
            switch (cmb_type.SelectedIndex)
            {
                case 0:
                    // With no unit, class or search filter, the result is ArcGISCommand's own list
                    // object. The filters always build new lists, so the shared lists are never
                    // modified here.
                    filteredCrdnList = ArcGISCommand.CoordinateList;
                    break;
                case 1:
                    filteredCrdnList = ArcGISCommand.ProjectedCoordinate;
                    break;
                case 2:
                    filteredCrdnList = ArcGISCommand.GeographicCoordinate;
                    break;
            }

            if (cmb_unit.SelectedIndex > 0)
                FilterCrdnByCondition(ref filteredCrdnList, FilterKey.CrdnUnit);
            if (cmb_class.SelectedIndex > 0)
                FilterCrdnByCondition(ref filteredCrdnList, FilterKey.CrdnClass);

            // Cached before the search filter is applied, so that M_timer_Tick can redo just the
            // search.
            m_crdnTempList = filteredCrdnList;

            if (!string.IsNullOrEmpty(txt_searchContent.Text.ToString()))
                FilterCrdnByCondition(ref filteredCrdnList, FilterKey.SearchKey);
        }

        /// <summary>
        /// 根据条件过滤指定的坐标系列表
        /// </summary>
        /// <param name="filteredCrdnList">待过滤的坐标系列表</param>
        /// <param name="fKey">过滤类型</param>
        private void FilterCrdnByCondition(ref List<XmlCoordinateSystem> filteredCrdnList, FilterKey fKey)
        {
            // Each case swaps in a new filtered list through the ref parameter instead of removing
            // items from the list it was given.
            switch (fKey)
            {
                case FilterKey.CrdnUnit:
                    filteredCrdnList = filteredCrdnList.Where(crdn => crdn.CoordinateUnits == cmb_unit.SelectedItem.ToString()).ToList();
                    break;
                case FilterKey.CrdnClass:
                    filteredCrdnList = filteredCrdnList.Where(crdn => crdn.Class == cmb_class.SelectedItem.ToString()).ToList();
                    break;
                case FilterKey.SearchKey:
                    // AreaDetail is matched case-insensitively, while WKID is matched as a digit
                    // substring. For example, the search "432" matches WKID 4326.
                    filteredCrdnList = filteredCrdnList.Where(crdn => crdn.AreaDetail.ToLower().Contains(txt_searchContent.Text.ToLower()) || crdn.WKID.ToString().Contains(txt_searchContent.Text)).ToList();
                    break;
            }
        }
        #endregion

        private enum FilterKey
        {
            CrdnType,
            CrdnUnit,
            CrdnClass,
            SearchKey
        }
    }
}
