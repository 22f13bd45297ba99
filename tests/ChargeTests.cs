/*
 * Drives the billing plug-in end to end. Each test builds a fresh database with TestDb, opens the
 * plug-in on it, and triggers a bill or the settings dialog. TestDb closes whatever modal window
 * the step raises. Results are then read from private fields by reflection once the preview has
 * closed, or from the database after the settings dialog's OK. The OleDb connection type comes
 * through the Charge alias, the same reference that supplies the plug-in.
 */
extern alias Charge;

using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Charge::System.Data.OleDb;
using Charge::zenviFen.Charge;
using Xunit;

namespace zenviFen.Tests
{
    /// <summary>
    /// The billing plug-in as the viewer uses it, on a database with the tariffs 07 at 1.0 and 070
    /// at 2.0 per 10 seconds.
    /// </summary>
    public class ChargeTests
    {
        /// <summary>
        /// Both prefixes begin every 070 number, so a 070 call shows which prefix wins; the middle
        /// value of each row is NULL.
        /// </summary>
        const string TARIFFS = "INSERT INTO tblTarifi VALUES ('07', NULL, 1.0), ('070', NULL, 2.0)";

        static string Call(string number, string duration, string code)
        {
            // Durations such as 0:01'25 contain an apostrophe, so it is doubled for the SQL
            // literal; the number and code are inserted as given, and date, time, extension and
            // trunk are the same for every call.
            return string.Format("INSERT INTO tblCentralaLog VALUES ('2024-03-15 00:00:00', '', '10:15AM', '101', '01', '{0}', '{1}', '{2}')", number, duration.Replace("'", "''"), code);
        }

        static zenviFenCharge Open(string db)
        {
            OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db);
            connection.Open();
            zenviFenCharge charge = new zenviFenCharge();
            // The plug-in gets an already opened connection plus an empty grid and data set; the
            // test that needs a real grid builds its own.
            charge.Open(connection, new DataGrid(), new DataSet());
            return charge;
        }

        static object Field(zenviFenCharge charge, string name)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with a
            // NullReferenceException rather than at an assertion.
            return typeof(zenviFenCharge).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(charge);
        }

        /// <summary>
        /// Shows the bill's preview, closes it, and gives the bill and its total.
        /// </summary>
        static DataTable Preview(zenviFenCharge charge, Action preview, out double total)
        {
            // The preview is modal, so it is closed from the timer inside WhileModal; only after
            // it closes are the private total and bill table read.
            TestDb.WhileModal<PrintPreviewDialog>(preview, dialog => dialog.Close());
            total = (double)Field(charge, "m_Vkupno");
            return (DataTable)Field(charge, "m_SmetkaTable");
        }

        static string[] Column(DataTable table, string name)
        {
            // Values go through ToString, so prices and amounts are compared in their default text
            // form, such as 0.5 or 18.
            return table.Rows.Cast<DataRow>().Select(dr => dr[name].ToString()).ToArray();
        }

        [Fact]
        public void Bill_PricesByLongestPrefixOrLocalRate_PerStarted10Seconds()
        {
            // The local row sets 0.5 as the local price with pulse billing off. 2 456-789 matches
            // no prefix, and the two numbers with angle brackets are expected to stay off the
            // bill.
            string db = TestDb.Create(TARIFFS, "INSERT INTO tblLocal VALUES (0.5, 0, 0.2)",
                Call("070123456", "0:01'25", ""), Call("075555555", "0:00'10", ""), Call("2 456-789", "0:00'11", ""),
                Call("<12>", "0:05'00", ""), Call("07>12", "0:05'00", ""));
            DataTable log = TestDb.Query(db, "SELECT * FROM tblCentralaLog");
            zenviFenCharge charge = Open(db);

            double total;
            DataTable bill = Preview(charge, () => charge.PrintPreview(log), out total);

            // Only the digits of 2 456-789 are kept, and both bracketed numbers are left out.
            Assert.Equal(new[] { "070123456", "075555555", "2456789" }, Column(bill, "DialNumber"));
            Assert.Equal(new[] { "2", "1", "0.5" }, Column(bill, "Price"));
            // 070123456 for 85 seconds matches 070 over 07 and starts 9 periods, 9 × 2.0 = 18;
            // 075555555 for 10 seconds is one period at 1.0; 2456789 for 11 seconds starts 2
            // periods at the local 0.5, giving 1.
            Assert.Equal(new[] { "18", "1", "1" }, Column(bill, "Iznos"));
            // 18 + 1 + 1 = 20.
            Assert.Equal(20.0, total);
        }

        [Fact]
        public void Bill_StopsAfterTheMessage_WhenTheBillQueryFails()
        {
            string db = TestDb.Create(TARIFFS, Call("070123456", "0:00'10", ""));
            DataTable log = TestDb.Query(db, "SELECT * FROM tblCentralaLog");
            // Dropping the log table after its rows are read makes the plug-in's own bill query
            // fail while PrintPreview still gets data.
            TestDb.Query(db, "DROP TABLE tblCentralaLog");
            zenviFenCharge charge = Open(db);

            // The failure shows a message box instead of the preview; WhileModal<Form> takes
            // whichever form is visible first and closes it.
            TestDb.WhileModal<Form>(() => charge.PrintPreview(log), box => box.Close());

            // No bill table was built, so the plug-in did not go on to the preview.
            Assert.Null(Field(charge, "m_SmetkaTable"));
        }

        [Fact]
        public void Bill_ByPulses_ChargesPulsesTimesPulsePrice()
        {
            // The second local value turns on pulse billing at 0.25 a pulse, and the call's code 6
            // is its pulse count.
            string db = TestDb.Create(TARIFFS, "INSERT INTO tblLocal VALUES (0.5, 1, 0.25)", Call("070123456", "0:01'25", "6"));
            zenviFenCharge charge = Open(db);

            double total;
            DataTable bill = Preview(charge, () => charge.PrintPreview(TestDb.Query(db, "SELECT * FROM tblCentralaLog")), out total);

            // 6 × 0.25 = 1.5, whereas 85 seconds at the 070 rate would give 18, so duration and
            // tariff are ignored.
            Assert.Equal(new[] { "1.5" }, Column(bill, "Iznos"));
            Assert.Equal(1.5, total);
        }

        [Fact]
        public void SelectedBill_TakesOnlyTheSelectedGridRows()
        {
            string db = TestDb.Create(TARIFFS, Call("070123456", "0:00'10", ""), Call("075555555", "0:00'10", ""), Call("071111111", "0:00'10", ""));
            DataTable log = TestDb.Query(db, "SELECT * FROM tblCentralaLog");
            zenviFenCharge charge = Open(db);
            DataGrid grid = new DataGrid();
            // The grid has no parent form, so it is given a binding context here to bind to the
            // log.
            grid.BindingContext = new BindingContext();
            grid.DataSource = log;
            // Only the second row is selected.
            grid.Select(1);

            double total;
            // This overload takes the grid, so only its selected rows are billed.
            DataTable bill = Preview(charge, () => charge.PrintPreview(grid, log), out total);

            Assert.Equal(new[] { "075555555" }, Column(bill, "DialNumber"));
        }

        [Fact]
        public void Settings_ShowSavedRates_AndOKReplacesBothTables()
        {
            string db = TestDb.Create(TARIFFS, "INSERT INTO tblLocal VALUES (0.5, 0, 0.2)");
            zenviFenCharge charge = Open(db);

            // The seventh menu item opens the settings dialog; the edits below are made while it
            // is modal.
            TestDb.WhileModal<frmChargeSettings>(() => charge.ChargeMenu.MenuItems[6].PerformClick(), f =>
            {
                // The tariff grid is bound to a table of prefix and price only.
                DataTable tariffs = (DataTable)((DataGrid)f.Controls.Find("dgTarifi", true)[0]).DataSource;
                // The final rows 00 and 07 show that this first row is the 070 tariff.
                tariffs.Rows[0].Delete();
                tariffs.Rows.Add("00", 10.0);
                // The dialog opens showing the saved pulse price, 0.2.
                Assert.Equal(0.2m, ((NumericUpDown)f.Controls.Find("numImpulsPrice", true)[0]).Value);
                ((NumericUpDown)f.Controls.Find("numLocalPrice", true)[0]).Value = 0.75m;
                ((CheckBox)f.Controls.Find("chkImpuls", true)[0]).Checked = true;
                ((NumericUpDown)f.Controls.Find("numImpulsPrice", true)[0]).Value = 0.3m;
                // After OK the database holds exactly the edited rows: the deleted tariff is gone
                // and tblLocal has a single row.
                f.AcceptButton.PerformClick();
            });

            DataTable tblTarifi = TestDb.Query(db, "SELECT BeginsWith, PricePer10Seconds FROM tblTarifi ORDER BY BeginsWith");
            Assert.Equal(new[] { "00", "07" }, Column(tblTarifi, "BeginsWith"));
            Assert.Equal(new[] { "10", "1" }, Column(tblTarifi, "PricePer10Seconds"));
            DataTable tblLocal = TestDb.Query(db, "SELECT * FROM tblLocal");
            // tblLocal's columns are local price, pulse flag and pulse price, in that order.
            Assert.Equal(new object[] { 0.75, true, 0.3 }, tblLocal.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void Menu_ItemsDisabledOnPopup_ByTheRefusedLicence()
        {
            zenviFenCharge charge = new zenviFenCharge();
            // No key is attached, so the licence is refused even before Open.
            Assert.False(charge.isLicense);

            // OnPopup is protected and normally runs when the menu opens, so it is invoked by
            // reflection on the Charge menu itself.
            typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(charge.ChargeMenu, new object[] { EventArgs.Empty });

            // Every item is disabled, not only some of them.
            Assert.All(charge.ChargeMenu.MenuItems.Cast<MenuItem>(), mi => Assert.False(mi.Enabled));
        }
    }
}
