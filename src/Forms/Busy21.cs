using System.Drawing;
using System.Windows.Forms;

namespace QrDisplay.Forms
{
    /// <summary>The Busy21 POS window: a preview of the customer display (Global.busy21).</summary>
    public class Busy21 : Form
    {
        public PictureBox pictureBox1 = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public Busy21()
        {
            Text = "Busy21";
            ClientSize = new Size(400, 320);
            Controls.Add(pictureBox1);
        }
    }
}
