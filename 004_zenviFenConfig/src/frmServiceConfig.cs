/*
 * A settings dialog that clones the shared ServiceConfig and ClinetConfig and lays out one
 * labelled control per setting, top to bottom, with m_Top as the running row position. On OK it
 * copies every control back into the clones and hands them to Configuration, which saves them and
 * makes them current. Cancel never touches the clones, and because they are copies the shared
 * settings stay as they were. The form's height is set last, from m_Top after the final row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zenviFen.Config
{
    /// <summary>
    /// Edits copies of the current settings; OK saves them through Configuration, Cancel discards
    /// them.
    /// </summary>
    public class frmServiceConfig : Form
    {
        private ServiceConfig m_ServiceConfig;
        private ClinetConfig m_ClientConfig;

        private NumericUpDown numPort;
        private NumericUpDown numBoundRate;
        private NumericUpDown numDataBit;
        private NumericUpDown numParity;
        private NumericUpDown numStopBit;
        private TextBox txtDatabaseFile;
        private TextBox txtCentrala;
        private CheckBox chkSendDTR;
        private TextBox txtOrganization;
        private TextBox txtAddress;
        private TextBox txtTelNumber;
        private TextBox txtFaxNumber;
        private TextBox txtWeb;
        private TextBox txteMail;
        private TextBox txtDataBase;

        /// <summary>
        /// The Y position in pixels of the next row. AddLabel reads it, AddNumber and AddText
        /// advance it by 25, and the DTR check box advances it by 35.
        /// </summary>
        private int m_Top = 10;

        public frmServiceConfig()
        {
            // Cloned so that edits reach the shared settings only through WriteServiceConfig and
            // WriteClientConfig on OK.
            m_ServiceConfig = (ServiceConfig)Configuration.CurentConfiguration.ServiceConfig.Clone();
            m_ClientConfig = (ClinetConfig)Configuration.CurentConfiguration.ClientConfig.Clone();

            Text = "zenviFen Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // The last argument is the control's maximum. A saved port of 300, for example, shows
            // as 255, and that clamped value is saved if OK is pressed.
            numPort = AddNumber("numPort", "COM port:", m_ServiceConfig.Port, 255);
            numBoundRate = AddNumber("numBoundRate", "Baud rate:", m_ServiceConfig.BoundRate, 921600);
            numDataBit = AddNumber("numDataBit", "Data bits:", m_ServiceConfig.DataBit, 8);
            numParity = AddNumber("numParity", "Parity (0 none, 1 odd, 2 even):", m_ServiceConfig.Parity, 4);
            numStopBit = AddNumber("numStopBit", "Stop bits:", m_ServiceConfig.StopBit, 2);
            txtDatabaseFile = AddText("txtDatabaseFile", "Database file:", m_ServiceConfig.DatabaseFile);
            txtCentrala = AddText("txtCentrala", "Exchange type:", m_ServiceConfig.Centrala);
            chkSendDTR = new CheckBox();
            chkSendDTR.Name = "chkSendDTR";
            chkSendDTR.Text = "Send DTR";
            chkSendDTR.Checked = m_ServiceConfig.SendDTR;
            chkSendDTR.Location = new Point(200, m_Top);
            Controls.Add(chkSendDTR);
            // The check box row is 35 high rather than the 25 used by AddNumber and AddText, which
            // leaves a gap before the client settings.
            m_Top += 35;

            txtOrganization = AddText("txtOrganization", "Organization:", m_ClientConfig.Organization);
            txtAddress = AddText("txtAddress", "Address:", m_ClientConfig.Address);
            txtTelNumber = AddText("txtTelNumber", "Phone:", m_ClientConfig.TelNumber);
            txtFaxNumber = AddText("txtFaxNumber", "Fax:", m_ClientConfig.FaxNumber);
            txtWeb = AddText("txtWeb", "Web:", m_ClientConfig.Web);
            txteMail = AddText("txteMail", "e-mail:", m_ClientConfig.eMail);
            // This is the client's database path, ClientConfig.DataBase, which the viewer opens.
            // It is not the service's DatabaseFile above, even though both rows carry the same
            // label.
            txtDataBase = AddText("txtDataBase", "Database file:", m_ClientConfig.DataBase);

            Button btnOK = new Button();
            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.Location = new Point(300, m_Top + 10);
            btnOK.Click += new EventHandler(btnOK_Click);
            Controls.Add(btnOK);

            Button btnCancel = new Button();
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(390, m_Top + 10);
            Controls.Add(btnCancel);

            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // After the fifteen rows above, m_Top ends at 395 (10 + 14 × 25 + 35). The buttons
            // therefore sit at 405 and the client area is 445 high.
            ClientSize = new Size(480, m_Top + 50);
        }

        private void AddLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(10, m_Top + 3);
            label.Size = new Size(185, 20);
            Controls.Add(label);
        }

        /// <summary>
        /// Clamps value into 0..maximum before assigning it, because NumericUpDown throws for a
        /// value outside its range and its Minimum stays 0. A negative saved value therefore shows
        /// as 0.
        /// </summary>
        private NumericUpDown AddNumber(string name, string text, int value, int maximum)
        {
            AddLabel(text);
            NumericUpDown number = new NumericUpDown();
            number.Name = name;
            number.Maximum = maximum;
            number.Value = Math.Max(0, Math.Min(value, maximum));
            number.Location = new Point(200, m_Top);
            number.Size = new Size(100, 20);
            Controls.Add(number);
            m_Top += 25;
            return number;
        }

        private TextBox AddText(string name, string text, string value)
        {
            AddLabel(text);
            TextBox textBox = new TextBox();
            textBox.Name = name;
            textBox.Text = value;
            textBox.Location = new Point(200, m_Top);
            textBox.Size = new Size(270, 20);
            Controls.Add(textBox);
            m_Top += 25;
            return textBox;
        }

        /// <summary>
        /// Copies every control into the clones, changed or not, so each property is written out
        /// again.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_ServiceConfig.Port = (int)numPort.Value;
            m_ServiceConfig.BoundRate = (int)numBoundRate.Value;
            m_ServiceConfig.DataBit = (int)numDataBit.Value;
            m_ServiceConfig.Parity = (int)numParity.Value;
            m_ServiceConfig.StopBit = (int)numStopBit.Value;
            m_ServiceConfig.DatabaseFile = txtDatabaseFile.Text;
            m_ServiceConfig.Centrala = txtCentrala.Text;
            m_ServiceConfig.SendDTR = chkSendDTR.Checked;

            m_ClientConfig.Organization = txtOrganization.Text;
            m_ClientConfig.Address = txtAddress.Text;
            m_ClientConfig.TelNumber = txtTelNumber.Text;
            m_ClientConfig.FaxNumber = txtFaxNumber.Text;
            m_ClientConfig.Web = txtWeb.Text;
            m_ClientConfig.eMail = txteMail.Text;
            m_ClientConfig.DataBase = txtDataBase.Text;

            // Each Write saves to the registry first and only then makes the holder current. If
            // the service write throws, the client settings are not saved and the form does not
            // close with OK.
            Configuration.CurentConfiguration.WriteServiceConfig(m_ServiceConfig);
            Configuration.CurentConfiguration.WriteClientConfig(m_ClientConfig);

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
