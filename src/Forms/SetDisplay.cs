using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QrDisplay;

namespace QrDisplayFree.Forms
{
    /// <summary>
    /// Asks for the display type when none is set, and saves it to DisplayType.txt, where
    /// MainModule.ReadDisplayType reads it.
    /// </summary>
    public class SetDisplay : Form
    {
        public ComboBox comboDisplayType = new ComboBox { Location = new Point(12, 12), Width = 260 };
        private readonly Button buttonSave = new Button { Text = "Save", Location = new Point(196, 44) };

        public SetDisplay()
        {
            Text = "Select your display";
            ClientSize = new Size(284, 76);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            comboDisplayType.Items.AddRange(new object[] { "ttl_new", "wifi", "wifi1", "mqtt", "serial", "usb", "tp310", "display", "yk042" });
            comboDisplayType.Text = Global.f.displayType;
            buttonSave.Click += buttonSave_Click;
            Controls.AddRange(new Control[] { comboDisplayType, buttonSave });
            AcceptButton = buttonSave;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            Global.f.displayType = comboDisplayType.Text.Trim();
            File.WriteAllText(Application.StartupPath + "\\DisplayType.txt", Global.f.displayType);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
