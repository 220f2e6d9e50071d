/*
 * Windows Forms control that hosts a LocationServiceControl through an ElementHost. Ctrl is
 * created after InitializeComponent because the host exists only from then on.
 */
using System.Windows.Forms;


namespace ArcGIS.UserControls
{
    public partial class LocationFormContainer : UserControl
    {
        public LocationFormContainer()
        {
            InitializeComponent();
            this.Ctrl = new LocationServiceControl();
            this.elementHost1.Child = this.Ctrl;
        }
        public LocationServiceControl Ctrl
        {
            get;
            set;
        }
    }
}
