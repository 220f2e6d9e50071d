/*
 * Dialog that collects a data URL. Add records the text in Url, sets IsAddMapLayer when it
 * contains "/MapServer" and closes with DialogResult true. Cancel closes without setting either.
 */
using CADFramework;
using System;
using System.Linq;
using System.Windows;

namespace ArcGIS.Forms
{
    /// <summary>
    /// AddDataByUrl.xaml 的交互逻辑
    /// </summary>
    public partial class AddDataByUrl : Window
    {
        public bool IsAddMapLayer { get; set; }

        public string Url { get; set; }
        public AddDataByUrl()
        {
            InitializeComponent();
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        public void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Add does nothing, and the dialog stays open, unless the active CAD document's full
            // path is a key in ArcGISCommand.ArcGISInfoDic.
            if (!ArcGISCommand.ArcGISInfoDic.Keys.Contains(CADFramework.CadDocument.FullPath))
                return;
            if (txt_dataUrl.Text.Contains("/MapServer"))
                IsAddMapLayer = true;
            else
                IsAddMapLayer = false;
            Url = txt_dataUrl.Text;
            DialogResult = true;
            this.Close();
        }

        public void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
