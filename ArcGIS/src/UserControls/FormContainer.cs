using System.Windows.Forms;


namespace ArcGIS.UserControls
{
    /// <summary>
    /// The WinForms control the content palette shows; LocationFormContainer is its twin for the
    /// Locate tab.
    /// </summary>
    public partial class FormContainer : UserControl
    {
        public FormContainer()
        {
            InitializeComponent();
            // The WPF panel is created after InitializeComponent so that elementHost1 already
            // exists to host it.
            this.Ctrl = new ContentDisplayControl();
            this.elementHost1.Child = this.Ctrl;
        }
        public ContentDisplayControl Ctrl
        {
            get;
            set;
        }
    }
}
