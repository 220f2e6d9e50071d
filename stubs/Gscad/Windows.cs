// Stand-in for the CAD program's API (Gssoft.Gscad.Windows): a palette set that keeps its tabs and its
// Visible state; nothing is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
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
        private readonly List<KeyValuePair<string, Control>> m_Tabs = new List<KeyValuePair<string, Control>>();

        public PaletteSet(string name, Guid toolId)
        {
            Name = name;
        }

        public string Name { get; set; }
        public PaletteSetStyles Style { get; set; }
        public Size MinimumSize { get; set; }
        public bool Visible { get; set; }

        public void Add(string name, Control control)
        {
            m_Tabs.Add(new KeyValuePair<string, Control>(name, control));
        }

        public void Activate(int index)
        {
            if (index < 0 || index >= m_Tabs.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
