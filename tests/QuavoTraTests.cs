/*
 * Covers the viewer's main window and the call-log printer. The window test saves a client
 * configuration pointing at a two-call database and checks what the grid and menu show. The
 * printer tests draw pages onto a bitmap, one DrawPage call per page, through a subclass that
 * notes what gets printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using quavoTra;
using zenviFen.Config;
using zenviFen.Prining;
using Xunit;

namespace zenviFen.Tests
{
    public class QuavoTraTests
    {
        /// <summary>
        /// Notes which rows the log printer writes and on which page it draws its begin-table block.
        /// </summary>
        class RecordingLogPrinter : CentralaLogPrinter
        {
            /// <summary>
            /// Set by the test's page loop; the printer does not change it.
            /// </summary>
            public int Page = 1;
            public List<int> BeginTablePages = new List<int>();
            public List<object> PrintedRows = new List<object>();

            public RecordingLogPrinter(DataTable table) : base(table) { }

            /// <summary>
            /// Records the current page, then draws as usual.
            /// </summary>
            public override void DrawBeginTable(Graphics g)
            {
                BeginTablePages.Add(Page);
                base.DrawBeginTable(g);
            }

            /// <summary>
            /// Only the DialNumber cell is noted, so each printed row adds exactly one entry.
            /// </summary>
            protected override string GetCellDatatString(DataRow dr, CColumn columnXML)
            {
                if (columnXML.Name == "DialNumber")
                    PrintedRows.Add(dr["DialNumber"]);
                return base.GetCellDatatString(dr, columnXML);
            }
        }

        [Fact]
        public void MainWindow_ShowsTheDatabasesCallLog()
        {
            ClinetConfig client = new ClinetConfig();
            // Apostrophes in the durations are doubled for SQL.
            client.DataBase = TestDb.Create(
                "INSERT INTO tblCentralaLog VALUES ('2024-03-15 00:00:00', '', '10:15AM', '101', '01', '070123456', '0:01''25', '12')",
                "INSERT INTO tblCentralaLog VALUES ('2024-03-16 00:00:00', '*', '11:02AM', '102', '02', '023112233', '0:00''09', '3')");
            Configuration.CurentConfiguration.WriteClientConfig(client);

            using (frmMain frm = new frmMain())
            {
                frm.Show();
                // Only direct children are searched, and exactly one DataGrid is expected.
                DataGrid grid = frm.Controls.OfType<DataGrid>().Single();
                CurrencyManager rows = (CurrencyManager)grid.BindingContext[grid.DataSource];
                Assert.Equal(2, rows.Count);
                // Row 1, column 5 is the second call's number.
                Assert.Equal("023112233", grid[1, 5]);
                // Menu texts carry & before their access keys, so it is stripped before comparing.
                Assert.Equal(new[] { "File", "Charge" }, frm.Menu.MenuItems.Cast<MenuItem>().Select(mi => mi.Text.Replace("&", "")));
            }
        }

        [Fact]
        public void LogPrinter_PrintsEveryRowOverThePages_CompanyBlockOnFirstOnly()
        {
            DataTable log = new DataTable();
            log.Columns.Add("DATE", typeof(DateTime));
            log.Columns.Add("DialNumber", typeof(string));
            // With 120 rows the test expects at least three pages.
            for (int i = 0; i < 120; i++)
                log.Rows.Add(new DateTime(2024, 3, 15), "07" + i);

            RecordingLogPrinter printer = new RecordingLogPrinter(log);
            using (Bitmap page = new Bitmap(850, 1200))
            using (Graphics g = Graphics.FromImage(page))
            {
                // DrawPage returns true while rows remain, so Page ends as the number of pages
                // drawn.
                while (printer.DrawPage(g))
                    printer.Page++;
            }

            Assert.True(printer.Page > 2);
            Assert.Equal(new[] { 1 }, printer.BeginTablePages);
            // Every row is printed once and in table order, none repeated or skipped at page
            // breaks.
            Assert.Equal(log.Rows.Cast<DataRow>().Select(dr => dr["DialNumber"]), printer.PrintedRows);
        }

        [Fact]
        public void LogPrinter_WithAMalformedLayoutFile_PrintsWithTheDefaults()
        {
            DataTable log = new DataTable();
            log.Columns.Add("DialNumber", typeof(string));
            log.Rows.Add("070123456");
            string layout = Path.Combine(Application.StartupPath, "LogPrinter.xml");
            string saved = File.ReadAllText(layout);
            CentralaLogPrinter printer = null;
            try
            {
                // Columns is never closed, so the file is not well-formed XML.
                File.WriteAllText(layout, "<LogPrinter><Columns Heigth=\"25\"></LogPrinter>");
                // Reading it raises a message box, which is closed here; the printer is still
                // constructed.
                TestDb.WhileModal<Form>(() => printer = new CentralaLogPrinter(log), box => box.Close());
            }
            finally
            {
                // The real layout is restored even if construction throws, since later tests read
                // the same file.
                File.WriteAllText(layout, saved);
            }

            using (Bitmap page = new Bitmap(850, 1200))
            using (Graphics g = Graphics.FromImage(page))
                Assert.False(printer.DrawPage(g));
        }
    }
}
