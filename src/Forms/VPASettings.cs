using System;
using System.Drawing;
using System.Windows.Forms;

namespace QrDisplay.Forms
{
    /// <summary>
    /// Asks for the POS plugin's UPI settings (QR template with VPA_TOKEN, PAYEE_NAME_TOKEN,
    /// AMOUNT_TOKEN and ORDER_ID_TOKEN; VPA; payee name; required value) and stores them as the
    /// one row of the table Busy21Cash reads.
    /// </summary>
    public class VPASettings : Form
    {
        public TextBox textTemplate = new TextBox { Location = new Point(110, 12), Width = 300 };
        public TextBox textVpa = new TextBox { Location = new Point(110, 40), Width = 300 };
        public TextBox textPayee = new TextBox { Location = new Point(110, 68), Width = 300 };
        public TextBox textRequired = new TextBox { Location = new Point(110, 96), Width = 300 };
        private readonly Button buttonSave = new Button { Text = "Save", Location = new Point(335, 126) };

        public VPASettings()
        {
            Text = "VPA settings";
            ClientSize = new Size(422, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            string[] names = { "QR template", "VPA", "Payee name", "Required" };
            for (int i = 0; i < names.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(12, 15 + 28 * i), AutoSize = true });
            }
            var settings = Database.Select("VPA_SETTINGS_QUERY");
            if (settings != null && settings.Rows.Count > 0)
            {
                textTemplate.Text = settings.Rows[0]["QR_TEMPLATE_COLUMN"].ToString();
                textVpa.Text = settings.Rows[0]["VPA_COLUMN"].ToString();
                textPayee.Text = settings.Rows[0]["PAYEE_NAME_COLUMN"].ToString();
                textRequired.Text = settings.Rows[0]["REQUIRED_COLUMN"].ToString();
            }
            buttonSave.Click += buttonSave_Click;
            Controls.AddRange(new Control[] { textTemplate, textVpa, textPayee, textRequired, buttonSave });
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            Database.Execute("delete from VPA_SETTINGS_QUERY");
            Database.Execute("insert into VPA_SETTINGS_QUERY values (@p0, @p1, @p2, @p3)", textTemplate.Text, textVpa.Text, textPayee.Text, textRequired.Text);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
