using System.Drawing;
using System.Windows.Forms;

namespace QrDisplay.Forms
{
    /// <summary>The PetPooja POS window: a preview of the customer display (Global.petPooja).</summary>
    public class PetPooja : Form
    {
        public PictureBox pictureBox1 = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public PetPooja()
        {
            Text = "PetPooja";
            ClientSize = new Size(400, 320);
            Controls.Add(pictureBox1);
        }
    }
}
