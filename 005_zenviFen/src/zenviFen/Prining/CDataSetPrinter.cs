/*
 * Prints a DataTable as a paged grid, with its layout read from Charge.xml in the executable's
 * folder. DrawPage is called once per page. It re-reads the origin, page size and four region
 * layouts, then draws the optional page header, the column header row and then rows until the next
 * row would enter the footer band. m_RowCount carries over between calls so each page resumes
 * where the last one stopped, while m_cTopLeft is the drawing cursor reset on every page. A true
 * result means another page is needed. Only columns with a matching Column entry in the XML are
 * printed.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data;

namespace zenviFen.Prining
{
    public class CDataSetPrinter
    {
        protected XmlDocument xmlDoc;
        protected PrintDocument m_PrintDocument;
        protected DataTable m_DataTable;//Datatable to be printed
        protected SolidBrush m_ForeBrush = new SolidBrush(Color.Black);
        protected SolidBrush m_BackBrush = new SolidBrush(Color.Gainsboro);
        protected Pen m_LinePen = new Pen(Color.Black, 1f);
        protected Font m_Font = new Font("Verdana", 8f);

        /// <summary>
        /// Fixed table origin for the page; DrawVerticalLines starts from it.
        /// </summary>
        protected PointF m_TopLeft;
        /// <summary>
        /// Moving cursor: it starts at m_TopLeft and moves down by the header height and by each
        /// row height. With an origin of (50,50) and heights of 30, the header sits at y=50, the
        /// first row at 80 and the second at 110.
        /// </summary>
        protected PointF m_cTopLeft;
        /// <summary>
        /// Index of the next DataTable row to print. This class only ever increments it, so it is
        /// never reset between print runs here.
        /// </summary>
        protected int m_RowCount;
        protected SizeF m_PageSize;
        
        protected CDrawingLayout m_HeaderLayout;
        protected CDrawingLayout m_FooterLayout;
        protected CDrawingLayout m_BeginTableLayout;
        protected CDrawingLayout m_EndTableLayout;

        protected string m_FileName = Application.StartupPath + "\\Charge.xml";
        /// <summary>
        /// Encodes str as UTF-8 bytes and decodes those bytes as ISO-8859-5, one character per
        /// byte. ASCII text comes back unchanged, while a non-ASCII character turns into two or
        /// more characters.
        /// </summary>
        public string unicode_ISO8859_5(string str)
        {
            System.Text.Encoding iso = System.Text.Encoding.GetEncoding("iso-8859-5"); //ISO 8859-5 Encoding
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;//UTF-8 Encoding
            byte[] unicodebytes = unicode.GetBytes(str);//Convert to bytes to iso
            return iso.GetString(unicodebytes);
        }

        /// <summary>
        /// The reverse direction: encodes str as ISO-8859-5 bytes and decodes them as UTF-8.
        /// Characters that ISO-8859-5 cannot represent are replaced during encoding.
        /// </summary>
        public string ISO8859_5_ucicode(string str)
        {
            System.Text.Encoding iso = System.Text.Encoding.GetEncoding("iso-8859-5"); //ISO 8859-5 Encoding
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;//UTF-8 Encoding
            byte[] isobytes = iso.GetBytes(str);//Convert to bytes to iso
            return unicode.GetString(isobytes);
        }

        public CDataSetPrinter(DataTable dataTable) 
        {
            m_DataTable = dataTable;
            ReadXMLDoc();
            // Provisional origins only: DrawPage overwrites both from GetTopLeft on every page.
            m_TopLeft = new PointF(112f, 50f);
            m_cTopLeft = new PointF(112f, 50f);
        }

        /// <summary>
        /// A missing or unreadable file shows a message and leaves xmlDoc null, so every getter
        /// returns its built-in default.
        /// </summary>
        protected virtual void ReadXMLDoc()
        {
            try
            {
                if (!File.Exists(m_FileName))
                {
                    throw new IOException("Couldn't find: " + m_FileName);
                }
                this.xmlDoc = new XmlDocument();
                // Stops the document from fetching external DTDs or entities while it loads.
                this.xmlDoc.XmlResolver = null;
                this.xmlDoc.Load(m_FileName);
            }
            catch (XmlException ex)
            {
                // Reset because the new document is already assigned before Load fails, and the
                // getters test for null.
                this.xmlDoc = null;
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                this.xmlDoc = null;
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Finds Columns at top level or one level down, then takes the first Column whose trimmed
        /// Name equals name exactly. With no document or no match it returns a new CColumn named
        /// Default, which callers treat as do not print. Width defaults to 0 when the attribute is
        /// absent, not to 25. A missing Alignment leaves Near, and unrecognised text also gives
        /// Near. For example, Width="80" with Alignment="Right" gives a width of 80 aligned Near.
        /// </summary>
        protected CColumn FindColumn(string name)
        {
            if (xmlDoc == null)
            {
                return new CColumn();
            }

            CColumn column = null;

            XmlNode columns = null;
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                if (node.Name == "Columns")
                {
                    columns = node;
                    break;
                }
                else if (node.HasChildNodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "Columns")
                        {
                            columns = child;
                            break;
                        }
                    }
                }
            }

            if (columns != null && columns.HasChildNodes)
            {
                foreach (XmlNode column_node in columns.ChildNodes)
                {
                    if (column_node.Name == "Column")
                    {
                        string Name = string.Empty;
                        string DisplayName = string.Empty;
                        int Width = 0;
                        
                        

                        if (column_node.Attributes["Name"] != null)
                        {
                            Name = column_node.Attributes["Name"].InnerText.Trim();
                        }

                        // Skips other entries before any numbers are parsed, so their attributes
                        // are never read for this lookup.
                        if (Name != name)
                        {
                            continue;
                        }

                        if (column_node.Attributes["DisplayName"] != null)
                        {
                            DisplayName = column_node.Attributes["DisplayName"].InnerText.Trim();
                        }
                        if (column_node.Attributes["Width"] != null)
                        {
                            // int.Parse throws on non-numeric text, and nothing here catches it.
                            Width = int.Parse(column_node.Attributes["Width"].InnerText.Trim());
                        }
                        if (column_node.Attributes["Heigth"] != null)
                        {
                            int Height = int.Parse(column_node.Attributes["Heigth"].InnerText.Trim());
                        }
                       


                        column = new CColumn();
                        column.Name = Name;
                        column.DisplayName = DisplayName;
                        column.Width = Width;

                        if (column_node.Attributes["Alignment"] != null)
                        {
                            string text = column_node.Attributes["Alignment"].InnerText.Trim();

                            switch (text)
                            {
                                case "Far":
                                    column.Alignement = StringAlignment.Far;
                                    break;
                                case "Center":
                                    column.Alignement = StringAlignment.Center;
                                    break;
                                case "Near":
                                    column.Alignement = StringAlignment.Near;
                                    break;
                                default:
                                    column.Alignement = StringAlignment.Near;
                                    break;
                            }
                        }
                        if (column_node.Attributes["Format"] != null)
                        {
                            column.Format = column_node.Attributes["Format"].InnerText.Trim();
                        }

                        break;                        
                    }

                }
            }

            if (column == null)
            {
                return new CColumn();
            }
            return column;
        }

        /// <summary>
        /// Like the other getters below, this treats xmlDoc.ChildNodes[1] as the root, as when an
        /// XML declaration is the first child. It reads only that root's direct children. Heigth of
        /// the first Columns element sets the header row height, with a default of 30.
        /// </summary>
        protected int GetCollumnsHeigth()
        {
            int iRes = 30;

            if (xmlDoc == null)
            {
                return iRes;
            }

            XmlNode root = xmlDoc.ChildNodes[1];
            
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Columns")
                {
                    if (node.Attributes["Heigth"] != null)
                    {
                        iRes = int.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                   
                    break;
                }
            }
            return iRes;
        }

        /// <summary>
        /// Total table width taken from the Columns Width attribute, with a default of 30. It is
        /// not the sum of the per-column widths, so the header box lines up with the column lines
        /// only when the two agree.
        /// </summary>
        protected int GetCollumnsWidth()
        {
            int iRes = 30;
            if (xmlDoc == null)
            {
                return iRes;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Columns")
                {
                    if (node.Attributes["Width"] != null)
                    {
                        iRes = int.Parse(node.Attributes["Width"].InnerText.Trim());
                    }
                   
                    break;
                }
            }
            return iRes;
        }

        /// <summary>
        /// Height of every data row, from Rows Heigth, with a default of 30.
        /// </summary>
        protected int GetRowsHeigth()
        {
            int iRes = 30;

            if (xmlDoc == null)
            {
                return iRes;
            }

            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Rows")
                {
                    if (node.Attributes["Heigth"] != null)
                    {
                        iRes = int.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;
                }
            }
            return iRes;
        }

        /// <summary>
        /// Table origin from TopLeft X and Y, with a default of (50,50). DrawRows also uses Y as
        /// the bottom margin. float.Parse reads the decimal separator of the current culture.
        /// </summary>
        protected PointF GetTopLeft()
        {
            PointF point = new PointF(50f, 50f);
            
            if (xmlDoc == null)
            {
                return point;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "TopLeft")
                {
                    if (node.Attributes["X"] != null)
                    {
                        point.X = float.Parse(node.Attributes["X"].InnerText.Trim());
                    }

                    if (node.Attributes["Y"] != null)
                    {
                        point.Y = float.Parse(node.Attributes["Y"].InnerText.Trim());
                    }
                    break;
                }
            }
            return point;
        }

        /// <summary>
        /// Page size from PageSize Width and Heigth, with a default of 825 by 1166.
        /// </summary>
        protected SizeF GetPageSize()
        {
            SizeF size = new SizeF(825f, 1166f);

            if (xmlDoc == null)
            {
                return size;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "PageSize")
                {
                    if (node.Attributes["Width"] != null)
                    {
                        size.Width = float.Parse(node.Attributes["Width"].InnerText.Trim());
                    }

                    if (node.Attributes["Heigth"] != null)
                    {
                        size.Height = float.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;
                }
            }
            return size;
        }

        /// <summary>
        /// Only X, Width and Heigth are read; Y is never set. A missing PageHeader leaves a zero
        /// size, and DrawPage then skips the header. The three layout getters below follow the same
        /// shape for their own elements.
        /// </summary>
        protected CDrawingLayout GetHeaderLayout()
        {
            CDrawingLayout layout = new CDrawingLayout();
            
            if (xmlDoc == null)
            {
                return layout;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "PageHeader")
                {
                    if (node.Attributes["X"] != null)
                    {
                        layout.X = float.Parse(node.Attributes["X"].InnerText.Trim());
                    }
                    if (node.Attributes["Width"] != null)
                    {
                        layout.Size.Width = float.Parse(node.Attributes["Width"].InnerText.Trim());
                    }
                    if (node.Attributes["Heigth"] != null)
                    {
                        layout.Size.Height = float.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;
                }
            }
            return layout;
        }

        /// <summary>
        /// The Heigth read here reserves the footer band that DrawRows keeps free on every page.
        /// </summary>
        protected CDrawingLayout GetFooterLayout()
        {
            CDrawingLayout layout = new CDrawingLayout();
            
            if (xmlDoc == null)
            {
                return layout;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "PageFooter")
                {
                    if (node.Attributes["X"] != null)
                    {
                        layout.X = float.Parse(node.Attributes["X"].InnerText.Trim());
                    }
                    if (node.Attributes["Width"] != null)
                    {
                        layout.Size.Width = float.Parse(node.Attributes["Width"].InnerText.Trim());
                    }
                    if (node.Attributes["Heigth"] != null)
                    {
                        layout.Size.Height = float.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;

                }
            }
            return layout;
        }

        /// <summary>
        /// A nonzero size makes DrawTableHeader call DrawBeginTable, but only on the first page.
        /// </summary>
        protected CDrawingLayout GetBeginTableLayout()
        {
            CDrawingLayout layout = new CDrawingLayout();

            if (xmlDoc == null)
            {
                return layout;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "BeginTable")
                {
                    if (node.Attributes["X"] != null)
                    {
                        layout.X = float.Parse(node.Attributes["X"].InnerText.Trim());
                    }
                    if (node.Attributes["Width"] != null)
                    {
                        layout.Size.Width = float.Parse(node.Attributes["Width"].InnerText.Trim());
                    }
                    if (node.Attributes["Heigth"] != null)
                    {
                        layout.Size.Height = float.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;
                }
            }
            return layout;
        }

        /// <summary>
        /// A nonzero size makes DrawRows call DrawEndTable once the last row is printed, if it
        /// fits.
        /// </summary>
        protected CDrawingLayout GetEndTableLayout()
        {
            CDrawingLayout layout = new CDrawingLayout();
            
            if (xmlDoc == null)
            {
                return layout;
            }
            XmlNode root = xmlDoc.ChildNodes[1];

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "EndTable")
                {
                    if (node.Attributes["X"] != null)
                    {
                        layout.X = float.Parse(node.Attributes["X"].InnerText.Trim());
                    }
                    if (node.Attributes["Width"] != null)
                    {
                        layout.Size.Width = float.Parse(node.Attributes["Width"].InnerText.Trim());
                    }
                    if (node.Attributes["Heigth"] != null)
                    {
                        layout.Size.Height = float.Parse(node.Attributes["Heigth"].InnerText.Trim());
                    }
                    break;

                }
            }
            return layout;
        }

        /// <summary>
        /// Settings are re-read and the cursor is reset for each page, while m_RowCount is kept, so
        /// each call continues from the first unprinted row.
        /// </summary>
        public bool DrawPage(Graphics g)
        {
            m_TopLeft = GetTopLeft();
            m_cTopLeft = new PointF(m_TopLeft.X, m_TopLeft.Y);
            
            m_PageSize = GetPageSize();
            m_HeaderLayout = GetHeaderLayout();
            m_FooterLayout = GetFooterLayout();
            m_BeginTableLayout = GetBeginTableLayout();
            m_EndTableLayout = GetEndTableLayout();

            // Both dimensions must be nonzero; a missing or partial PageHeader entry suppresses
            // the header.
            if (m_HeaderLayout != null && m_HeaderLayout.Size.Width != 0 && m_HeaderLayout.Size.Height != 0 ) 
            {
                // Draw the page header on the top left
                DrawPageHeader(g);
            }

            // Draw the table header
            DrawTableHeader(g);
            
            // Draw the table's rows
            return DrawRows(g);
        }

       

        /// <summary>
        /// The begin-table block is drawn only while no rows have been printed, which means only on
        /// the first page. The header row is then drawn at m_cTopLeft as it stands after that hook.
        /// Every page repeats this header row.
        /// </summary>
        public void DrawTableHeader(Graphics g)
        {
            
            // Draw the begin table placeholder
            if (m_RowCount == 0)
            {
                if (m_BeginTableLayout != null && m_BeginTableLayout.Size.Height != 0 && m_BeginTableLayout.Size.Width != 0)
                {
                    DrawBeginTable(g);
                }
            }


            StringFormat frm = new StringFormat();
            frm.Alignment = StringAlignment.Center;
            frm.LineAlignment = StringAlignment.Center;
           
            RectangleF rcTableHeader = new RectangleF();

            rcTableHeader.X = m_cTopLeft.X;
            rcTableHeader.Y = m_cTopLeft.Y;

            int nCollumnHeigth = GetCollumnsHeigth();

            rcTableHeader.Height = nCollumnHeigth;
            rcTableHeader.Width = GetCollumnsWidth();

            // Fill comes before border, so the fill does not paint over the outline.
            g.FillRectangle(m_BackBrush, rcTableHeader);
            g.DrawRectangle(m_LinePen, rcTableHeader.X, rcTableHeader.Y, rcTableHeader.Width, rcTableHeader.Height);

            // Titles are centred in each column's own box, and x moves right only for printed
            // columns. With widths of 100 and 60 from x=50, the boxes start at 50 and 150.
            float x = m_cTopLeft.X;
            for (int i = 0; i < m_DataTable.Columns.Count; i++)
            {
                string columnName = m_DataTable.Columns[i].ToString();
                CColumn column = FindColumn(columnName);
                if (column.Name != CColumn.DEFAULT_COLUMN)
                {
                    RectangleF rc1 = new RectangleF(x, m_cTopLeft.Y, column.Width, rcTableHeader.Height);

                    g.DrawString(column.DisplayName, m_Font, m_ForeBrush, rc1, frm);

                    x += column.Width;
                }
            }

            frm.Dispose();
            // Moves the cursor below the header so the first row starts under it.
            m_cTopLeft.Y += rcTableHeader.Height;

        }

        /// <summary>
        /// Draws rows from m_RowCount until the next row would reach the limit of page height minus
        /// top margin minus footer height. It then draws the grid lines and the footer. Once every
        /// row is printed, it draws the end-table block if that fits.
        /// </summary>
        public bool DrawRows(Graphics g)
        {
            bool isNextPage = false;
            StringFormat frm = new StringFormat();
            frm.Trimming = StringTrimming.EllipsisCharacter;
            frm.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            frm.Alignment = StringAlignment.Near;
            frm.LineAlignment = StringAlignment.Center;
          
            RectangleF rcRow = new RectangleF();
            int nRowsHeigth = GetRowsHeigth();

            float fFootReservedHeigth = 0f;
            float fMarginTop = GetTopLeft().Y;
            
            if (m_FooterLayout != null && m_FooterLayout.Size.Height > 0f)
            {
                fFootReservedHeigth = m_FooterLayout.Size.Height;
            }

            for (int i = m_RowCount; i < m_DataTable.Rows.Count; i++)
            {
                //Actual row
                DataRow dr = m_DataTable.Rows[i];

                //Row x = columns left margin
                float x = m_cTopLeft.X;

                //Rectangle row formatting
                rcRow.X = m_cTopLeft.X;
                // Each row starts at the cursor and at the table's left edge.
                rcRow.Y = m_cTopLeft.Y;
                rcRow.Height = nRowsHeigth;
                
                // Only the bottom line and the page-break test use rcRow; its width plays no part
                // in either.
                rcRow.Width = GetCollumnsWidth();


                //If the actual row height is out of the page - current row heigth + foot reserved heigth
                if (rcRow.Y + rcRow.Height >= m_PageSize.Height - fMarginTop - fFootReservedHeigth)
                {
                    //Pass on a next page
                    isNextPage = true;
                    //Exit the loop
                    break;
                }

                //For every collumn in the current row
                for (int j = 0; j < m_DataTable.Columns.Count; j++)
                {
                    //Current Column Name
                    string columnName = m_DataTable.Columns[j].ToString();
                    //Call base method to find the column to print detail
                    CColumn column = FindColumn(columnName);

                    //If column has detail for print
                    if (column.Name != CColumn.DEFAULT_COLUMN)
                    {
                        //Rectangle for current column
                        RectangleF rc1 = new RectangleF(x, m_cTopLeft.Y, column.Width, nRowsHeigth);

                        // Overridable so that subclasses can change how a cell becomes text; the
                        // Format setting is not applied by the base method.
                        string text = GetCellDatatString(dr, column);

                        // StringFormat is shared across cells, so alignment is set again for each
                        // column.
                        frm.Alignment = column.Alignement;

                        // Write column at rectangle position
                        g.DrawString(text, m_Font, m_ForeBrush, rc1, frm);

                        // Next column X 
                        x += column.Width;
                    }
                }

               

                // Counted before the cursor moves, so m_RowCount always points at the first row
                // not yet drawn.
                m_RowCount++;

                //Draw last line for that row.
                g.DrawLine(m_LinePen, rcRow.X, rcRow.Bottom, x, rcRow.Bottom);

                //Move the local 'brush' so it draw the next row at the right y
                m_cTopLeft.Y += rcRow.Height;
                
            }
            frm.Dispose();

            //Draw all the vertical lines, for the entire table
            DrawVerticalLines(g);

            // Draw the page footer
            if (fFootReservedHeigth > 0)
            {
                // The footer is drawn on every page that reserves space for it, not only the last
                // page.
                DrawPageFooter(g);
            }
            
            // If all rows has been printed, draw the table footer
            if (m_RowCount >= m_DataTable.Rows.Count)
            {
                // Draw the end table placeholder
                if (m_EndTableLayout != null && m_EndTableLayout.Size.Height != 0 && m_EndTableLayout.Size.Width > 0)
                {
                    // If the end-table block does not fit below the last row, true is returned
                    // even though every row is printed. On the next page the header is drawn
                    // again, no rows remain, and the block is drawn there.
                    if (m_cTopLeft.Y + m_EndTableLayout.Size.Height <= m_PageSize.Height - fMarginTop - fFootReservedHeigth )
                    {
                        DrawEndTable(g);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // False once all rows are printed and the end-table block was drawn or not configured.
            return isNextPage;
        }

        protected virtual string GetCellDatatString(DataRow dr, CColumn columnXML)
        {
            // Reads the cell through the XML column name, which equals the DataTable column name
            // because FindColumn matched on it.
            return dr[columnXML.Name].ToString();
        }

        /// <summary>
        /// Draws the left edge at m_TopLeft.X and then the right edge of each printed column. Each
        /// line runs from the table origin down to the current cursor, so it covers the header and
        /// this page's rows.
        /// </summary>
        protected void DrawVerticalLines(Graphics g)
        {
            float x = m_TopLeft.X;
            float y = m_TopLeft.Y;
            float cY = m_cTopLeft.Y;

            g.DrawLine(m_LinePen, x, y, x, cY);
            for (int i = 0; i < m_DataTable.Columns.Count; i++)
            {
                string columnName = m_DataTable.Columns[i].ToString();
                CColumn column = FindColumn(columnName);
                if (column.Name != CColumn.DEFAULT_COLUMN)
                {
                    x += column.Width;
                    g.DrawLine(m_LinePen, x, y, x, cY);
                }
            }
        }

        /// <summary>
        /// This hook and the three after it do nothing here. They are called only when their layout
        /// has a nonzero size, and DrawEndTable is also called only when its block fits.
        /// </summary>
        public virtual void DrawPageHeader(Graphics g)
        {
        }

        public virtual void DrawPageFooter(Graphics g)
        {
        }

        public virtual void DrawBeginTable(Graphics g)
        {
        }

        public virtual void DrawEndTable(Graphics g)
        {
        }
    }
}
