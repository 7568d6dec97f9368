using System.Drawing;
using System.Windows.Forms;

namespace QrDisplay
{
    /// <summary>A small "please wait" box shown by WaitFormFunc while a window loads.</summary>
    public class WaitForm : Form
    {
        public WaitForm()
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(240, 60);
            Controls.Add(new Label { Text = "Loading, please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        public WaitForm(Form parent) : this()
        {
            if (parent != null)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(parent.Left + (parent.Width - Width) / 2, parent.Top + (parent.Height - Height) / 2);
            }
        }

        public void CloseWaitForm()
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
