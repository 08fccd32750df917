using System.Drawing;
using System.Windows.Forms;

namespace GarteTix
{
    /// <summary>
    /// A small "please wait" box with the hourglass cursor. It shows itself (modeless) as soon as
    /// it is created and paints at once, because the caller then blocks its thread with the long
    /// job (e.g. saving a workbook); the caller closes it with Close().
    /// </summary>
    public class HourGlassMessageBox : Form
    {
        public HourGlassMessageBox(string message, string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);
            Cursor = Cursors.WaitCursor;
            Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(500, 0) });
            Show();
            Refresh();
        }
    }
}
