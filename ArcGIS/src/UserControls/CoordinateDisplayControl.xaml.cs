/*
 * Displays one XmlCoordinateSystem given at construction, making it the DataContext so the XAML
 * binds directly to its members. The property is set only from the constructor, before any handler
 * can subscribe, so its change notification reaches no one.
 */
using ArcGIS.CoordinateSystem;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ArcGIS.UserControls
{

    /// <summary>
    /// CoordinateDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class CoordinateDisplayControl : UserControl, INotifyPropertyChanged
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
        public CoordinateDisplayControl(XmlCoordinateSystem crdn)
        {
            InitializeComponent();
            this.CoordinateSystem = crdn;
            // Set after InitializeComponent has built the bindings, which then resolve against the
            // coordinate system.
            this.DataContext = CoordinateSystem;

        }

        protected internal virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
