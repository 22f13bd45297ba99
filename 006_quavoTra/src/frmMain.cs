/*
 * A window that opens the client's database, loads all of tblCentralaLog into a DataSet shown in a
 * docked DataGrid, and wires print and print preview to one PrintDocument. The OleDb and
 * zenviFen.Charge types come in through the extern alias Charge. The billing object is given the
 * same connection, grid and DataSet, and supplies the second top-level menu. Each print or preview
 * run makes a fresh CentralaLogPrinter at BeginPrint, which then draws one page after another
 * until it reports no more.
 */
extern alias Charge;

using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using Charge::System.Data.OleDb;
using Charge::zenviFen.Charge;
using zenviFen.Config;

namespace quavoTra
{
    /// <summary>
    /// The call-log viewer: tblCentralaLog in a grid, printed through CentralaLogPrinter, with the
    /// billing plug-in's menu.
    /// </summary>
    public class frmMain : Form
    {
        private OleDbConnection m_DbConnection;
        private DataSet m_DSCentralaLog = new DataSet("CentralaLog");
        private DataGrid m_DGCentralaLog = new DataGrid();
        private PrintDocument m_PrintDocument = new PrintDocument();
        private PrintPreviewDialog m_PrintPreview = new PrintPreviewDialog();
        private PrintDialog m_PrintDialog = new PrintDialog();
        private CentralaLogPrinter m_LogPrinter;
        private zenviFenCharge m_Charge = new zenviFenCharge();

        public frmMain()
        {
            Text = "quavoTra";
            Size = new System.Drawing.Size(900, 600);

            // The connection opens in the constructor and stays open for the form's life, shared
            // with m_Charge. If it cannot open, the constructor throws and the window is never
            // shown.
            m_DbConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Configuration.CurentConfiguration.ClientConfig.DataBase);
            m_DbConnection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            adapter.SelectCommand = new OleDbCommand("SELECT * FROM tblCentralaLog", m_DbConnection);
            // Fill creates the first table of the DataSet, which the grid and the printer then use
            // as Tables[0].
            adapter.Fill(m_DSCentralaLog);

            m_DGCentralaLog.Dock = DockStyle.Fill;
            m_DGCentralaLog.CaptionText = "Call log";
            m_DGCentralaLog.DataSource = m_DSCentralaLog.Tables[0];
            Controls.Add(m_DGCentralaLog);

            m_PrintPreview.Document = m_PrintDocument;
            m_PrintDialog.Document = m_PrintDocument;
            m_PrintDocument.BeginPrint += new PrintEventHandler(m_PrintDocument_BeginPrint);
            m_PrintDocument.PrintPage += new PrintPageEventHandler(m_PrintDocument_PrintPage);

            MenuItem menuFile = new MenuItem("&File");
            menuFile.MenuItems.Add("&Print...", new EventHandler(menuPrint_Click));
            menuFile.MenuItems.Add("Print Pre&view...", new EventHandler(menuPrintPreview_Click));
            menuFile.MenuItems.Add("-");
            menuFile.MenuItems.Add("E&xit", new EventHandler(menuExit_Click));

            // Runs after Fill, so the charge object is given a DataSet that is already loaded.
            m_Charge.Open(m_DbConnection, m_DGCentralaLog, m_DSCentralaLog);
            Menu = new MainMenu(new MenuItem[] { menuFile, m_Charge.ChargeMenu });
        }

        /// <summary>
        /// A printer's row count is never reset, so each print job gets a new one.
        /// </summary>
        private void m_PrintDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            m_LogPrinter = new CentralaLogPrinter(m_DSCentralaLog.Tables[0]);
        }

        private void m_PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // HasMorePages set to true makes the PrintDocument raise PrintPage again for the next
            // page.
            e.HasMorePages = m_LogPrinter.DrawPage(e.Graphics);
        }

        private void menuPrint_Click(object sender, EventArgs e)
        {
            if (m_PrintDialog.ShowDialog() == DialogResult.OK)
                m_PrintDocument.Print();
        }

        private void menuPrintPreview_Click(object sender, EventArgs e)
        {
            // Preview also raises BeginPrint and PrintPage, so it builds its own printer just as a
            // real print does.
            m_PrintPreview.ShowDialog();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
