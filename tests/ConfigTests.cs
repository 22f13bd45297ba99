/*
 * Exercises the setup dialog, which edits both the service's and the client's settings. Each test
 * fills controls found by name and presses a button from inside WhileModal. It then reads the
 * configuration store again, so the assertions see what was saved rather than what the dialog
 * still holds.
 */
using System.Windows.Forms;
using zenviFen.Config;
using Xunit;

namespace zenviFen.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Picks by control type. Numbers must come as a boxed int, which NumericUpDown takes as a
        /// decimal and rejects outside its range; anything neither numeric nor a check box gets its
        /// Text.
        /// </summary>
        static void Set(Form form, string name, object value)
        {
            // Find also searches nested containers; a misspelt name finds nothing and indexing the
            // empty result throws.
            Control control = form.Controls.Find(name, true)[0];
            if (control is NumericUpDown)
                ((NumericUpDown)control).Value = (int)value;
            else if (control is CheckBox)
                ((CheckBox)control).Checked = (bool)value;
            else
                control.Text = (string)value;
        }

        static void Press(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        [Fact]
        public void SetupDialog_OK_SavesEverySetting()
        {
            // The form is created outside WhileModal so its DialogResult can be read after
            // ShowDialog returns.
            frmServiceConfig frm = new frmServiceConfig();
            TestDb.WhileModal<frmServiceConfig>(() => frm.ShowDialog(), f =>
            {
                Set(f, "numPort", 3);
                Set(f, "numBoundRate", 19200);
                Set(f, "numDataBit", 7);
                Set(f, "numParity", 2);
                Set(f, "numStopBit", 2);
                Set(f, "txtDatabaseFile", "/tmp/service.mdb");
                Set(f, "txtCentrala", "Other PBX");
                Set(f, "chkSendDTR", false);
                Set(f, "txtOrganization", "Acme");
                Set(f, "txtAddress", "Main St 1");
                Set(f, "txtTelNumber", "111");
                Set(f, "txtFaxNumber", "222");
                Set(f, "txtWeb", "acme.example");
                Set(f, "txteMail", "info@acme.example");
                Set(f, "txtDataBase", "/tmp/client.mdb");
                // btnOK saves and closes the dialog, which ends ShowDialog.
                Press(f, "btnOK");
            });

            Assert.Equal(DialogResult.OK, frm.DialogResult);
            // Re-reading loads the stored settings into CurentConfiguration, so a value that was
            // shown but not written fails the comparison.
            Configuration.CurentConfiguration.ReadServiceConfig();
            Configuration.CurentConfiguration.ReadClientConfig();
            ServiceConfig service = Configuration.CurentConfiguration.ServiceConfig;
            Assert.Equal(new object[] { 3, 19200, 7, 2, 2, "/tmp/service.mdb", "Other PBX", false },
                new object[] { service.Port, service.BoundRate, service.DataBit, service.Parity, service.StopBit, service.DatabaseFile, service.Centrala, service.SendDTR });
            ClinetConfig client = Configuration.CurentConfiguration.ClientConfig;
            Assert.Equal(new[] { "Acme", "Main St 1", "111", "222", "acme.example", "info@acme.example", "/tmp/client.mdb" },
                new[] { client.Organization, client.Address, client.TelNumber, client.FaxNumber, client.Web, client.eMail, client.DataBase });
        }

        [Fact]
        public void SetupDialog_Cancel_KeepsSavedSettings()
        {
            // A known organization is saved first, so the cancelled edit has something to differ
            // from.
            ClinetConfig client = new ClinetConfig();
            client.Organization = "Saved";
            Configuration.CurentConfiguration.WriteClientConfig(client);

            frmServiceConfig frm = new frmServiceConfig();
            TestDb.WhileModal<frmServiceConfig>(() => frm.ShowDialog(), f =>
            {
                Set(f, "txtOrganization", "Changed");
                // Cancel closes the dialog, and the stored name is expected to stay Saved.
                Press(f, "btnCancel");
            });

            Configuration.CurentConfiguration.ReadClientConfig();
            Assert.Equal("Saved", Configuration.CurentConfiguration.ClientConfig.Organization);
        }
    }
}
