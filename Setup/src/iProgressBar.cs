/*
 * Wraps the control pgb_progress so callers set its maximum and position, and read the position
 * back, as whole numbers.
 */
using System.Windows.Controls;

namespace Setup
{
    /// <summary>
    /// iProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class iProgressBar : UserControl
    {
        public iProgressBar()
        {
            InitializeComponent();
        }

        public void SetMaximumValue(long dMaximum)
        {
            pgb_progress.Maximum = dMaximum;
        }

        public void SetCurrentValue(long dCurrent)
        {
            pgb_progress.Value = dCurrent;
        }

        public long GetCurrentValue()
        {
            // Convert.ToInt64 rounds the stored value to the nearest whole number, ties to even,
            // so 2.5 reads back as 2.
            return System.Convert.ToInt64(pgb_progress.Value);
        }
    }
}
