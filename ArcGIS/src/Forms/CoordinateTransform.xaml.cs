/*
 * A dialog that collects a DWG save path and a target coordinate system for a coordinate
 * transformation, next to a read-only display of the input system passed in. Confirm sets
 * DialogResult to true only after both values are set, and the caller then reads FileSavePath and
 * OutputCrdn.
 */
using ArcGIS.CoordinateSystem;
using CADFramework;
using Gssoft.Gscad.ApplicationServices;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ArcGIS.Forms
{
    /// <summary>
    /// CoordinateTransform.xaml 的交互逻辑
    /// </summary>
    public partial class CoordinateTransform : Window
    {
        public string FileSavePath { get; set; }
        public XmlCoordinateSystem OutputCrdn { get; set; }

        public CoordinateTransform(string szInputCrdnInfo)
        {
            InitializeComponent();
            txtBox_InputCrdn.Text = szInputCrdnInfo;
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
        }

        private void Btn_SaveFileDialog_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = RxEntryPoint<ArcGISLocalSetting>.L("DWG(*.dwg)|*.dwg");
            // Suggests a name from the current drawing. For example, site.dwg gives
            // site_CoordinateTransform.
            saveFileDialog.FileName = string.Format("{0}_CoordinateTransform", Path.GetFileNameWithoutExtension(CadDocument.Name));

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileSavePath = saveFileDialog.FileName;
                txtBox_SavePath.Text = FileSavePath;
            }
        }

        private void Btn_SelectCrdn_Click(object sender, RoutedEventArgs e)
        {
            CoordinateSystemSelector coordinateSystemSelector = new CoordinateSystemSelector() { ShowInTaskbar = false };

            var helper = new System.Windows.Interop.WindowInteropHelper(coordinateSystemSelector);
            // The selector is owned by the CAD main window, so it stays in front of it while shown
            // modally.
            helper.Owner = Gssoft.Gscad.ApplicationServices.Core.Application.MainWindow.Handle;

            if (coordinateSystemSelector.ShowDialog() == true)
            {
                var outputCrdnSys = coordinateSystemSelector.CrdnSystem;
                OutputCrdn = outputCrdnSys;
                txtBox_OutputCrdn.Text = outputCrdnSys.CoordinateSystemName;
            }
        }

        private void Btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Both the path text and the property are checked, together with a chosen output
            // system.
            if (string.IsNullOrEmpty(txtBox_SavePath.Text) || string.IsNullOrEmpty(FileSavePath) || OutputCrdn == null)
            {
                MessageBox.Show(RxEntryPoint<ArcGISLocalSetting>.L("Please check your input."), RxEntryPoint<ArcGISLocalSetting>.L("Alert"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false to the caller.
            Close();
        }
    }
}
