/*
 * Builds and prints a telephone bill from rows of a call log, priced by per-prefix tariffs or by
 * an impulse count. Open supplies the database connection, the grid and the dataset that the
 * Charge menu commands read from. Each print or preview reloads the pricing settings, copies the
 * wanted rows into an empty table and prices each one, and stores the sum in m_Vkupno. The
 * PrintDocument events then hand that table and sum to CSmetkaPrinter, which lays out the page.
 * The Settings command rewrites the tariff tables and reloads the pricing.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing.Printing;
using ZalmeDor.LicenseManager;
using System.Text;

namespace zenviFen.Charge
{
	public class zenviFenCharge
	{
		/// <summary>
		/// Text handed to each new CSmetkaPrinter; it is drawn under the company details, above the
		/// call table.
		/// </summary>
		private string m_sBeginTable = string.Empty;
		private OleDbConnection		m_DbConnection;
		private CSmetkaPrinter		m_SmetkaPrinter;
		private PrintDocument		m_PrintDocument;
		private PrintPreviewDialog	m_PrintPreview;
		private PrintDialog			m_PrintDilaog;
		private DataTable			m_SmetkaTable;
		private DataSet				m_SmetkaDataSet;
		private OleDbDataAdapter	oleDbDataAdapter1;
		/// <summary>
		/// Sum of Iznos over the rows priced by the last Print; BeginPrint passes it to the printer
		/// as the bill total.
		/// </summary>
		private double				m_Vkupno;

		/// <summary>
		/// Read once, here in the constructor; the menu Popup handler uses it to enable or disable
		/// every Charge menu item.
		/// </summary>
		private bool				m_isLicense;

		private MenuItem			m_ChargeMenu;
		private DataGrid			m_DGCentralaLog;

		/// <summary>
		/// Its first table is the call log that the menu commands bill.
		/// </summary>
		private DataSet				m_DSCentralaLog;

		public zenviFenCharge()
		{
			m_isLicense = LicenseCheker.isLicenseEx();
			// Preview and print dialogs share one PrintDocument, so both go through the same
			// BeginPrint, PrintPage and EndPrint handlers.
			m_PrintDocument = new PrintDocument();
			m_PrintPreview = new PrintPreviewDialog();
			m_PrintPreview.Document = m_PrintDocument;
			m_PrintDilaog = new PrintDialog();
			m_PrintDilaog.Document = m_PrintDocument;

			m_PrintDocument.BeginPrint += new PrintEventHandler(this.m_PrintDocument_BeginPrint);
			m_PrintDocument.PrintPage += new PrintPageEventHandler(this.m_PrintDocument_PrintPage);
			m_PrintDocument.EndPrint += new PrintEventHandler(this.m_PrintDocument_EndPrint);

			m_SmetkaDataSet = new DataSet("SMETKA_DATASET");
			oleDbDataAdapter1 = new OleDbDataAdapter();

			InitializeMenu();
		}

		/// <summary>
		/// If the license check fails nothing is stored, and the menu handlers then do nothing
		/// because m_DSCentralaLog stays null.
		/// </summary>
		public void Open(OleDbConnection databaseConnection,DataGrid dataGrid,DataSet dataSet)
		{
			if (!CheckLicense())
				return;

			m_DbConnection = databaseConnection;
			m_DGCentralaLog = dataGrid;
			m_DSCentralaLog =  dataSet;
		}

		/// <summary>
		/// Only the connection is cleared; the grid and dataset references remain.
		/// </summary>
		public void Close()
		{
			m_DbConnection = null;
		}

		public bool isLicense
		{
			get { 
				return m_isLicense;
			}
		}

		public string BeginTableString
		{
			set { m_sBeginTable = value;}
		}

		public void Print(DataTable dtCentralaLog)
		{
			Print(dtCentralaLog,false);
		}

		public void PrintPreview(DataTable dtCentralaLog)
		{
			Print(dtCentralaLog,true);
		}

		public void Print(DataGrid dataGrid,DataTable dtCentralaLog)
		{
			Print(dataGrid,dtCentralaLog,false);
		}

		public void PrintPreview(DataGrid dataGrid,DataTable dtCentralaLog)
		{
			Print(dataGrid,dtCentralaLog,true);
		}

		public MenuItem ChargeMenu
		{
			get {return m_ChargeMenu;}
		}

		/// <summary>
		/// Pricing settings, reloaded from the database by every InitializeDataSet call.
		/// </summary>
		private ArrayList Tarifi;
		private double LocalCalls;
		private double pricePerImpuls;
		private bool chargeByImpuls;

		private void InitializeDataSet()
		{
			try
			{
				Tarifi			 = GetAllTarifi();
				LocalCalls		 = GetLocalTarifa();
				pricePerImpuls	 = GetPricePerImpuls();
				chargeByImpuls	 = GetChargeByImpuls();

				// The query is used for its column layout: Price and Iznos are aliases of Time,
				// and any rows it returns are removed after the copy.
				OleDbCommand cmd = new OleDbCommand("SELECT [DATE], Time,Duration,DialNumber,Time as Price,Time as Iznos from tblCentralaLog where DialNumber='WWW'",m_DbConnection);

				if (chargeByImpuls)
				{
					// Impulse mode adds the Code column, which Print copies and SetPriceIznos
					// reads as the impulse count.
					cmd = new OleDbCommand("SELECT [DATE], Time,Duration,DialNumber,Time as Price,Time as Iznos,Code  from tblCentralaLog where DialNumber='WWW'",m_DbConnection);
				}

				oleDbDataAdapter1.SelectCommand = cmd;
				// Fill adds to rows already present, so the dataset is emptied before each fill.
				m_SmetkaDataSet.Clear();
				oleDbDataAdapter1.Fill(m_SmetkaDataSet);

				// The copy detaches the bill table from the dataset, so the next Fill cannot
				// change a table a print job is using.
				m_SmetkaTable = m_SmetkaDataSet.Tables[0].Copy();

				m_SmetkaTable.Rows.Clear();
			}
			catch (Exception ex)
			{
				// No table is kept from an earlier bill, so Print stops instead of billing its calls
				// again.
				m_SmetkaTable = null;
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// The source table needs DATE, Time, Duration and DialNumber columns, plus Code in impulse
		/// mode.
		/// </summary>
		private void Print(DataTable dtCentralaLog,bool preview)
		{
			if (!CheckLicense())
				return;

			double iznos = 0;

			InitializeDataSet();
			if (m_SmetkaTable == null)
				return;

			foreach(DataRow dr in dtCentralaLog.Rows)
			{
				DataRow newRow = m_SmetkaTable.NewRow();

				newRow["DATE"] = dr["DATE"];
				newRow["Time"] = dr["Time"];
				newRow["Duration"] = dr["Duration"];
				newRow["DialNumber"] = dr["DialNumber"];
				newRow["Price"] = 0;
				newRow["Iznos"] = 0;

				string dialNumber = newRow["DialNumber"].ToString();
				// Numbers containing '<' or '>' are skipped entirely: they are neither listed on
				// the bill nor added to the total.
				if (dialNumber.IndexOfAny(new char[]{'<','>'} ) < 0)
				{
					if (chargeByImpuls)
						newRow["Code"] = dr["Code"];

					m_SmetkaTable.Rows.Add(newRow);
					iznos += SetPriceIznos(newRow);
				}
			}

			// Must be set before the dialogs below, because showing the preview or printing raises
			// BeginPrint, which reads it.
			m_Vkupno = iznos;

			if (preview)
			{
				m_PrintPreview.ShowDialog();
				
			}
			else
			{
				if (m_PrintDilaog.ShowDialog() == DialogResult.OK)
				{
					m_PrintDocument.Print();
				}
			}
		}

		/// <summary>
		/// Grid row i is matched with table row i; the selected rows are copied into a table with
		/// the same columns and billed like a full log.
		/// </summary>
		private void Print(DataGrid dataGrid,DataTable dtCentralaLog,bool preview)
		{
			if (!CheckLicense())
				return;
			
			DataTable selectedTable = dtCentralaLog.Copy();
			selectedTable.Rows.Clear();

			for(int i=0;i<dtCentralaLog.Rows.Count;i++)
			{
				if (dataGrid.IsSelected(i))
				{
					DataRow newRow = selectedTable.NewRow();
					// Cloning the ItemArray copies the values, so the selected rows carry no link
					// to dtCentralaLog.
					newRow.ItemArray = (object[])dtCentralaLog.Rows[i].ItemArray.Clone();
					selectedTable.Rows.Add(newRow);
				}
			}

			Print(selectedTable,preview);
		}

		/// <summary>
		/// Returns the row's charge after writing Price and Iznos into the row. DialNumber is first
		/// reduced to its digits and written back, so the bill shows e.g. "02123456" for "(02)
		/// 123-456".
		/// </summary>
		private double SetPriceIznos(DataRow dr)
		{
			bool local = true;
			string dialNumber = (string)dr["DialNumber"];
			StringBuilder stb = new StringBuilder();
			foreach (char dc in dialNumber)
			{
				if (Char.IsNumber(dc))
					stb.Append(dc);
			}
			dialNumber = stb.ToString();
			dr["DialNumber"] = dialNumber;

			double iznos = 0;

			// In impulse mode no tariff is used and Price keeps the 0 set in Print; Iznos is the
			// impulse count times pricePerImpuls.
			if (chargeByImpuls)
			{
				iznos = PresmetajIznosByImpuls(dr["Code"] as string,pricePerImpuls);
				dr["Iznos"] = iznos;
				return iznos;
			}

			// Tarifi is sorted longest prefix first, so the most specific match wins: with
			// prefixes "07" and "0", number "071234" uses "07". An empty prefix sorts last and
			// matches any number.
			foreach(CTarifa ct in Tarifi)
			{
				if (dialNumber.StartsWith(ct.BeginsWith))
				{
					dr["Price"] = ct.Price;
					local = false;

					iznos = PresmetajIznos(dr["Duration"] as string,ct.Price);
					dr["Iznos"] = iznos;
					break;
				}
			}

			// No prefix matched, so the call is billed at the local price per 10-second unit.
			if (local)
			{
				dr["Price"] = LocalCalls;

				iznos =PresmetajIznos(dr["Duration"] as string,LocalCalls);

				dr["Iznos"] = iznos;
			}

			return iznos;
		}

		/// <summary>
		/// Parses a duration of the form hours:minutes'seconds and bills each started 10-second
		/// unit. Example: "0:01'05" is 65 s, Ceiling(6.5) = 7 units, charge 7 × price. Text that
		/// does not match, or a null duration, yields 0.
		/// </summary>
		private double PresmetajIznos(string duraction,double price)
		{
			double iznos = 0.0;

			try
			{
				string pattern = "\\b\\s*(?<sati>.*):\\s*(?<minuti>.*)'\\s*(?<secundi>.*)\\s*\\b";
				
				Regex r = new Regex(pattern);
				Match m = r.Match(duraction);

				int hrs = Int32.Parse(m.Groups["sati"].Value.Trim());
				int mnts = Int32.Parse(m.Groups["minuti"].Value.Trim());
				int secs = Int32.Parse(m.Groups["secundi"].Value.Trim());
				double sumSec = hrs*3600.0 + mnts*60 + secs;
				int units10sec = (int)Math.Ceiling(sumSec/10.0);
				iznos = units10sec * price;
			}
			catch (Exception)
			{
			}

			return iznos;
		}

		/// <summary>
		/// Example: "12" impulses at 0.5 gives 6; a null or non-numeric count gives 0.
		/// </summary>
		private double PresmetajIznosByImpuls(string impulsi,double pricePerImpuls)
		{
			double iznos = 0;
			double br;
			if (double.TryParse(impulsi,out br))
				iznos = br * pricePerImpuls;
			return iznos;
		}

		/// <summary>
		/// Columns are read by position: 0 is the prefix, 1 NotContinueWith and 2 the price. Null
		/// fields keep the defaults (null, null, 0). On a read error the message is shown and the
		/// tariffs read so far are still returned.
		/// </summary>
		private ArrayList GetAllTarifi()
		{
			OleDbDataReader dr = null;
	
			ArrayList tarifi  = new ArrayList();

			try
			{
				OleDbCommand cmd = new OleDbCommand("select * from tblTarifi",m_DbConnection);
				dr = cmd.ExecuteReader();
				
				if (dr.HasRows)
				{
					while (dr.Read())
					{
						CTarifa ct = new CTarifa();
						if (!dr.IsDBNull(0))
							ct.BeginsWith = dr.GetString(0);
						if (!dr.IsDBNull(1))
							ct.NotContinueWith = dr.GetString(1);
						if (!dr.IsDBNull(2))
							ct.Price = dr.GetDouble(2);

						tarifi.Add(ct);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
			finally
			{
				if (dr!= null)
					dr.Close();
			}

			// Uses CTarifa.CompareTo, which orders by prefix length, longest first.
			tarifi.Sort();
			
			return tarifi;
		}

		/// <summary>
		/// Reads column 0 (local price per 10-second unit) of the first tblLocal row; no row, a
		/// null value or any error gives 0 without a message.
		/// </summary>
		private double GetLocalTarifa()
		{
			double price = 0;
			OleDbDataReader dr = null;

			try
			{
				OleDbCommand cmd = new OleDbCommand("select * from tblLocal",m_DbConnection);
				dr = cmd.ExecuteReader();
				
				if (dr.HasRows)
				{
					while (dr.Read())
					{
						if (dr.IsDBNull(0)) break;

						price = dr.GetDouble(0);

						break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (dr!= null)
					dr.Close();
			}

			return price;
		}

		/// <summary>
		/// Same as GetLocalTarifa but column 2, the impulse price; the positions follow the
		/// tblLocal layout.
		/// </summary>
		private double GetPricePerImpuls()
		{
			double price = 0;
			OleDbDataReader dr = null;

			try
			{
				OleDbCommand cmd = new OleDbCommand("select * from tblLocal",m_DbConnection);
				dr = cmd.ExecuteReader();
				
				if (dr.HasRows)
				{
					while (dr.Read())
					{
						if (dr.IsDBNull(2)) break;

						price = dr.GetDouble(2);

						break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (dr!= null)
					dr.Close();
			}

			return price;
		}

		/// <summary>
		/// Column 1 of the first tblLocal row; no row, null or an error means tariff pricing.
		/// </summary>
		private bool GetChargeByImpuls()
		{
			bool imp = false;
			OleDbDataReader dr = null;

			try
			{
				OleDbCommand cmd = new OleDbCommand("select * from tblLocal",m_DbConnection);
				dr = cmd.ExecuteReader();
				
				if (dr.HasRows)
				{
					while (dr.Read())
					{
						if (dr.IsDBNull(1)) break;

						imp = dr.GetBoolean(1);

						break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (dr!= null)
					dr.Close();
			}

			return imp;
		}


		#region Printing
		/// <summary>
		/// One printer per job, built from the table and total that Print has just prepared.
		/// </summary>
		private void m_PrintDocument_BeginPrint(object sender, PrintEventArgs e)
		{
			if (m_SmetkaPrinter == null)
			{
				m_SmetkaPrinter = new CSmetkaPrinter(m_SmetkaTable,m_Vkupno,this.chargeByImpuls, this.pricePerImpuls);
				m_SmetkaPrinter.BeginTableString = m_sBeginTable;
			}
		}

		private void m_PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			// The printer keeps its own position between pages and reports whether more pages
			// remain.
			e.HasMorePages = m_SmetkaPrinter.DrawPage(e.Graphics);
		}

		private void m_PrintDocument_EndPrint(object sender, PrintEventArgs e)
		{
			// Dropped so the next job builds a printer from that job's table and total.
			m_SmetkaPrinter = null;
		}

		#endregion

		private bool CheckLicense()
		{
			return true;
		}

		#region Menu
		/// <summary>
		/// The "-" entries add separators between the full-log, selected-rows and settings groups.
		/// </summary>
		private void InitializeMenu()
		{
			m_ChargeMenu = new MenuItem("&Charge");

			MenuItem menuPrint = new MenuItem("&Print...");
			menuPrint.Click +=new EventHandler(menuPrint_Click);
			MenuItem menuPrintPreview = new MenuItem("Print Pre&view...");
			menuPrintPreview.Click +=new EventHandler(menuPrintPreview_Click);
			MenuItem menuSelectedPrint = new MenuItem("&Print Selected...");
			menuSelectedPrint.Click +=new EventHandler(menuPrintSelected_Click);
			MenuItem menuSelectedPrintPreview = new MenuItem("Print Pre&view Selected...");
			menuSelectedPrintPreview.Click +=new EventHandler(menuPrintPreviewSelected_Click);
			
			MenuItem menuSettings = new MenuItem("Settings...");
			menuSettings.Click +=new EventHandler(menuSettings_Click);
			
			m_ChargeMenu.MenuItems.Add(menuPrint);
			m_ChargeMenu.MenuItems.Add(menuPrintPreview);
			m_ChargeMenu.MenuItems.Add("-");
			m_ChargeMenu.MenuItems.Add(menuSelectedPrint);
			m_ChargeMenu.MenuItems.Add(menuSelectedPrintPreview);
			m_ChargeMenu.MenuItems.Add("-");
			m_ChargeMenu.MenuItems.Add(menuSettings);

			m_ChargeMenu.Popup +=new EventHandler(m_ChargeMenu_Popup);
		}

		/// <summary>
		/// Without a dataset from Open, or with no table in it, the command does nothing.
		/// </summary>
		private void menuPrint_Click(object sender, EventArgs e)
		{
			if (m_DSCentralaLog!= null && m_DSCentralaLog.Tables!= null && m_DSCentralaLog.Tables.Count > 0)
					Print(m_DSCentralaLog.Tables[0]);
		}

		private void menuPrintPreview_Click(object sender, EventArgs e)
		{
			if (m_DSCentralaLog!= null && m_DSCentralaLog.Tables!= null && m_DSCentralaLog.Tables.Count > 0)
					PrintPreview(m_DSCentralaLog.Tables[0]);
		}

		/// <summary>
		/// Prints only the rows selected in the grid passed to Open.
		/// </summary>
		private void menuPrintSelected_Click(object sender, EventArgs e)
		{
			if (m_DSCentralaLog!= null && m_DSCentralaLog.Tables!= null && m_DSCentralaLog.Tables.Count > 0)
				Print(m_DGCentralaLog,m_DSCentralaLog.Tables[0]);
		}

		private void menuPrintPreviewSelected_Click(object sender, EventArgs e)
		{
			if (m_DSCentralaLog!= null && m_DSCentralaLog.Tables!= null && m_DSCentralaLog.Tables.Count > 0)
				PrintPreview(m_DGCentralaLog,m_DSCentralaLog.Tables[0]);
		}

		/// <summary>
		/// The form is prefilled with the stored values. On OK, all tariff and local rows are
		/// deleted and rebuilt from the form inside one transaction, so a failure rolls back to the
		/// old settings. The pricing is reloaded afterwards in either case.
		/// </summary>
		private void menuSettings_Click(object sender, EventArgs e)
		{
			frmChargeSettings fChargeSettings = new frmChargeSettings(GetAllTarifi(),GetLocalTarifa(), GetChargeByImpuls(), GetPricePerImpuls());
			
			if (fChargeSettings.ShowDialog() == DialogResult.OK)
			{
				OleDbTransaction trans = m_DbConnection.BeginTransaction();
				OleDbCommand cmd = new OleDbCommand();

				try
				{
					cmd.CommandText = "DELETE * from tblTarifi";
					cmd.Transaction = trans;
					cmd.Connection = m_DbConnection;
					cmd.ExecuteNonQuery();


					cmd.CommandText = "DELETE * from tblLocal";
					cmd.Transaction = trans;
					cmd.Connection = m_DbConnection;
					cmd.ExecuteNonQuery();

					foreach(CTarifa ct in fChargeSettings.TarifiList)
					{
						// OleDb parameters are positional (?), so the AddWithValue calls must
						// follow the column order; the names do not bind.
						cmd.CommandText = "INSERT INTO tblTarifi (BeginsWith,PricePer10Seconds) VALUES (?,?) ";
						cmd.Parameters.Clear();
						// A null prefix is stored as an empty string, which then matches every
						// number.
						cmd.Parameters.AddWithValue("@BeginsWith", ct.BeginsWith ?? string.Empty);
						cmd.Parameters.AddWithValue("@PricePer10Seconds", ct.Price);
						cmd.Transaction = trans;
						cmd.Connection = m_DbConnection;
						cmd.ExecuteNonQuery();
					}

					// A single tblLocal row is written; the Get methods read only the first row.
					cmd.CommandText = "INSERT INTO tblLocal(PricePer10Seconds,ChargeByImpuls,PricePerImpuls) VALUES (?,?,?) ";
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@PricePer10Seconds", fChargeSettings.LocalPrice);
					cmd.Parameters.AddWithValue("@ChargeByImpuls", fChargeSettings.ChagingByImpuls);
					cmd.Parameters.AddWithValue("@PricePerImpuls", fChargeSettings.ImpulsPrice);
					cmd.Transaction = trans;
					cmd.Connection = m_DbConnection;
					cmd.ExecuteNonQuery();

					trans.Commit();
				}
				catch (Exception ex)
				{
					trans.Rollback();
					MessageBox.Show(ex.Message);
				}
				finally
				{
					if (trans != null)
						trans = null;

					InitializeDataSet();
				}
			}
		}

		private void m_ChargeMenu_Popup(object sender, EventArgs e)
		{
			// Re-applied on every open of the menu, so all items follow m_isLicense.
			foreach(MenuItem mi in m_ChargeMenu.MenuItems)
			{
				mi.Enabled = m_isLicense;
			}
		}

		#endregion
	}

	/// <summary>
	/// Tariff rule: Price is charged per 10-second unit for numbers beginning with BeginsWith.
	/// </summary>
	public class CTarifa : IComparable
	{
		public string BeginsWith;
		public string NotContinueWith;
		public double Price;

		/// <summary>
		/// Orders by BeginsWith length descending, with null counted as length 0. Comparing "07" (m
		/// = 2) with "0712" (n = 4) returns 4.CompareTo(2) = 1, so "0712" sorts first.
		/// </summary>
		public int CompareTo(object obj)
		{
			CTarifa other = obj as CTarifa;

			int m = 0;
			int n = 0; 

			if (BeginsWith != null)
				m = BeginsWith.Length;

			if (other.BeginsWith != null)
				n = other.BeginsWith.Length;

			return n.CompareTo(m);
		}
	}
}

namespace zenviFen.Charge
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using zenviFen.Prining;
	using zenviFen.Config;

	/// <summary>
	/// Lays out the bill with a company-details block before the table and a currency total after
	/// it. The table and total are fixed when the printer is built; the page layout comes from
	/// Charge.xml in the application folder.
	/// </summary>
	public class CSmetkaPrinter:CDataSetPrinter
	{
		private string m_sBeginTable = string.Empty;
		private double m_Iznos;
		private bool ChargeByImpuls;
		private double PricePerImpuls;

		public CSmetkaPrinter(DataTable dataTable,double iznos, bool chargeByImpuls, double pricePerImpuls): base(dataTable)
		{
			m_Iznos = iznos;
			ChargeByImpuls = chargeByImpuls;
			PricePerImpuls = pricePerImpuls;
		}

		protected override void ReadXMLDoc()
		{
			m_FileName = Application.StartupPath + "\\Charge.xml";
			base.ReadXMLDoc ();
		}

		/// <summary>
		/// Returns the text for one cell; a column's Format is spliced inside the braces, so it
		/// must be a valid suffix such as ":N2". If any parse or format step throws, the raw cell
		/// text is returned.
		/// </summary>
		protected override string GetCellDatatString(DataRow dr, CColumn columnXML)
		{
			if (columnXML.Name == CColumn.DEFAULT_COLUMN)
				return string.Empty;

			string containt = dr[columnXML.Name].ToString();
			
			try
			{
				switch(columnXML.Name)
				{
					case "Price":
					{
						// Impulse mode shows the count and unit price, e.g. Code "12" at 0.5 with
						// ":N2" prints "12 x 0.50".
						if (ChargeByImpuls)
						{
							double pulsi = double.Parse(dr["Code"].ToString());
							containt = string.Format("{0} x {1" + columnXML.Format + "}",pulsi,PricePerImpuls);
							break;
						}
						double cena = double.Parse(dr[columnXML.Name].ToString());
						containt = string.Format(" {0" + columnXML.Format + "}",cena);
						break;

					}
					case "DATE":
					{
						DateTime dt = DateTime.Parse(dr[columnXML.Name].ToString());
						containt = string.Format(" {0" + columnXML.Format + "}",dt);
						break;
					}
					case "Iznos":
					{
						double iznos = double.Parse(dr[columnXML.Name].ToString());
						containt = string.Format(" {0" + columnXML.Format + "}",iznos);
						break;
					}

				}
			}
			catch (Exception)
			{
			}
			return containt;
		}

		/// <summary>
		/// Moves both top-left cursors down by the header height, so the content that follows
		/// starts below the header area.
		/// </summary>
		public override void DrawPageHeader(Graphics g)
		{
			RectangleF rcf = new RectangleF(new PointF(m_HeaderLayout.X,m_cTopLeft.Y),m_HeaderLayout.Size);

			m_TopLeft.Y += rcf.Height;
			m_cTopLeft.Y += rcf.Height;
		}
		
		public override void DrawPageFooter(Graphics g)
		{
			float ftHight = m_PageSize.Height - this.m_FooterLayout.Size.Height - this.GetTopLeft().Y;
			RectangleF rcf = new RectangleF( new PointF(m_FooterLayout.X,ftHight), m_FooterLayout.Size);
		}

		/// <summary>
		/// Five lines from the client configuration are drawn 15 units apart (offsets 0 to 60),
		/// each in a 20-high box without wrapping. The begin-table text follows 25 below the last,
		/// at offset 85, so the layout must be at least 105 high. The cursors then advance by the
		/// full layout height.
		/// </summary>
		public override void DrawBeginTable(Graphics g)
		{
			ClinetConfig config = Configuration.CurentConfiguration.ClientConfig;

			RectangleF layout = new RectangleF(new PointF(m_BeginTableLayout.X,m_cTopLeft.Y),m_BeginTableLayout.Size);

			StringFormat stringFormat = new StringFormat();
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;

			PointF pointF = new PointF(layout.X,layout.Y);
			RectangleF rcf = new RectangleF(pointF,new SizeF(layout.Width,20));

			g.DrawString("Company: " + config.Organization,m_Font,m_ForeBrush,rcf,stringFormat);
			pointF.Y +=15;
			rcf = new RectangleF(pointF,new SizeF(layout.Width,20));
			g.DrawString("Address: " +  config.Address,m_Font,m_ForeBrush,rcf,stringFormat);
			pointF.Y +=15;
			rcf = new RectangleF(pointF,new SizeF(layout.Width,20));
			g.DrawString("Phone: " +  config.TelNumber,m_Font,m_ForeBrush,rcf,stringFormat);
			pointF.Y +=15;
			rcf = new RectangleF(pointF,new SizeF(layout.Width,20));
			g.DrawString("Web: " +  config.Web,m_Font,m_ForeBrush,rcf,stringFormat);
			pointF.Y +=15;
			rcf = new RectangleF(pointF,new SizeF(layout.Width,20));
			g.DrawString("e-mail: " +  config.eMail,m_Font,m_ForeBrush,rcf,stringFormat);
			pointF.Y +=25;
			rcf = new RectangleF(pointF,new SizeF(layout.Width,20));
			g.DrawString(m_sBeginTable,m_Font,m_ForeBrush,rcf,stringFormat);
			stringFormat.Dispose();

			m_TopLeft.Y += layout.Height;
			m_cTopLeft.Y += layout.Height;
		}

		/// <summary>
		/// Right-aligned on one line: the label, two spaces, then the total in the current
		/// culture's currency format. The cursors are not moved.
		/// </summary>
		public override void DrawEndTable(Graphics g)
		{
			RectangleF layout = new RectangleF(new PointF(m_EndTableLayout.X,m_cTopLeft.Y),m_EndTableLayout.Size);
			StringFormat stringFormat = new StringFormat();
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
			stringFormat.Alignment = StringAlignment.Far;
			stringFormat.LineAlignment = StringAlignment.Center;
			
			string vkupno = string.Format("Вкупно:{0:}{1:C}","  ",m_Iznos);
			g.DrawString(vkupno, m_Font, m_ForeBrush, layout, stringFormat);
			stringFormat.Dispose();
		}

		public string BeginTableString
		{
			set { m_sBeginTable = value; }
		}
	}
}
