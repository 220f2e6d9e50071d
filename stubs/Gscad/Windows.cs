// Stand-in for the CAD program's API (Gssoft.Gscad.Windows): a palette set shown as a plain window, one tab
// for each control added, while Visible is true.
using System;
using System.Drawing;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace Gssoft.Gscad.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowCloseButton = 8
    }

    public class PaletteSet
    {
        private readonly Form m_Window = new Form();
        private readonly TabControl m_Tabs = new TabControl { Dock = DockStyle.Fill };

        public PaletteSet(string name, Guid toolId)
        {
            m_Window.Controls.Add(m_Tabs);
            // The window's close button hides the palette, as the CAD program's does.
            m_Window.FormClosing += (sender, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing)
                    return;
                e.Cancel = true;
                Visible = false;
            };
            Name = name;
        }

        public string Name
        {
            get => m_Window.Text;
            set => m_Window.Text = value;
        }

        public PaletteSetStyles Style { get; set; }

        public Size MinimumSize
        {
            get => m_Window.MinimumSize;
            set => m_Window.MinimumSize = value;
        }

        public bool Visible
        {
            get => m_Window.Visible;
            set => m_Window.Visible = value;
        }

        public void Add(string name, Control control)
        {
            var page = new TabPage(name);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            m_Tabs.TabPages.Add(page);
        }

        public void Activate(int index)
        {
            if (index < 0 || index >= m_Tabs.TabPages.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            m_Tabs.SelectedIndex = index;
        }
    }
}
