/*
 * Prints a log data table through the base dataset printer, with a header block above the table.
 * It loads its layout from an XML file beside the executable, formats each cell and draws the
 * header. The header shows client contact details from the current configuration, then the
 * begin-table text set by the caller. It then moves both top-left positions down by the header
 * layout height, so the table starts below the header.
 */
using System;
using System.Data;
using zenviFen.Config;
using zenviFen.Prining;
using System.Drawing;
using System.Windows.Forms;


namespace  quavoTra
{
    public class CentralaLogPrinter : CDataSetPrinter
    {

        /// <summary>
        /// Text drawn as the last header line; it stays empty unless BeginTableString is set before
        /// drawing.
        /// </summary>
        private string m_sBeginTable = String.Empty;

        public CentralaLogPrinter(DataTable dtCentralaLog)
            : base(dtCentralaLog)
        {
        }

        public string BeginTableString
        {
            set { m_sBeginTable = value; }
        }

        protected override void ReadXMLDoc()
        {
            // The file name is set before delegating, so the base reader is pointed at the file in
            // the application's startup folder.
            base.m_FileName = Application.StartupPath + "\\LogPrinter.xml";
            base.ReadXMLDoc();
        }


        protected override string GetCellDatatString(DataRow dr, CColumn columnXML)
        {
            string cellString = dr[columnXML.Name].ToString();
            // Any parse or format failure is swallowed, and the raw cell text is returned without
            // the leading space.
            try
            {
                switch (columnXML.Name)
                {
                    case "DATE":
                        DateTime dt = DateTime.Parse(dr[columnXML.Name].ToString());
                        // The column's Format is spliced into the placeholder, so a Format of
                        // ":yyyy-MM-dd" builds " {0:yyyy-MM-dd}".
                        cellString = String.Format(" {0" + columnXML.Format + "}", dt);
                        break;
                    default:
                        // Non-date cells get only a leading space.
                        cellString = String.Format(" {0}", cellString);
                        break;
                }

            }
            catch (Exception)
            {

            }

            return cellString;
        }


        public override void DrawBeginTable(Graphics g)
        {
            ClinetConfig config  = Configuration.CurentConfiguration.ClientConfig;
            // The header takes its X and size from the begin-table layout but its Y from the
            // current top-left position.
            RectangleF rect = new RectangleF(new PointF(base.m_BeginTableLayout.X, base.m_cTopLeft.Y), base.m_BeginTableLayout.Size);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Trimming = StringTrimming.EllipsisCharacter;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;
            PointF p = new PointF(rect.X, rect.Y);
            RectangleF rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(String.Format("Company: {0}",config.Organization), m_Font, m_ForeBrush, rs, stringFormat);

            // Each line box is 20 high but lines are stepped 15 apart, and the begin-table text
            // follows a 25 gap.
            p.Y += 15;
            rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(String.Format("Address: {0}", config.Address), m_Font, m_ForeBrush, rs, stringFormat);

            p.Y += 15;
            rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(String.Format("Phone: {0}", config.TelNumber), m_Font, m_ForeBrush, rs, stringFormat);

            p.Y += 15;
            rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(String.Format("Web: {0}", config.Web), m_Font, m_ForeBrush, rs, stringFormat);

            p.Y += 15;
            rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(String.Format("e-mail: {0}", config.eMail), m_Font, m_ForeBrush, rs, stringFormat);

            p.Y += 25;
            rs = new RectangleF(p, new SizeF(rect.Width, 20));
            g.DrawString(m_sBeginTable, m_Font, m_ForeBrush, rs, stringFormat);
            stringFormat.Dispose();

            // Both positions advance by the whole layout height, however many lines were drawn.
            base.m_TopLeft.Y += rect.Height;
            base.m_cTopLeft.Y += rect.Height;

        }
    }
}
