/*
 * Displays the details of one XmlCoordinateSystem passed to the constructor. The constructor makes
 * that object, not the control, the DataContext, so the XAML bindings resolve against the
 * coordinate system's own members. The setter is private and runs only during construction, so no
 * outside handler can yet be attached when it notifies.
 */
using ArcGIS.CoordinateSystem;
using CADFramework;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ArcGIS.UserControls
{
    /// <summary>
    /// CoordinateDetailDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class CoordinateDetailDisplayControl : UserControl, INotifyPropertyChanged
    {
        private XmlCoordinateSystem m_CoordinateSystem;
        public event PropertyChangedEventHandler PropertyChanged;
        public XmlCoordinateSystem CoordinateSystem
        {
            get { return m_CoordinateSystem; }
            private set
            {
                m_CoordinateSystem = value;
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }
        public CoordinateDetailDisplayControl(XmlCoordinateSystem crdn)
        {
            InitializeComponent();
            this.CoordinateSystem = crdn;
            // Set after InitializeComponent, so the bindings created there resolve against the
            // coordinate system.
            this.DataContext = CoordinateSystem;

        }


        protected internal virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
