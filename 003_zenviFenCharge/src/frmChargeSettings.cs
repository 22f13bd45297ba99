/*
 * A dialog that copies a list of CTarifa into a two-column DataTable shown in a DataGrid, and
 * shows the local price, the pulse flag and the pulse price in controls built by AddPrice. On OK
 * it first closes any pending grid edit and then sets the result. The read-only properties then
 * rebuild CTarifa objects from the table's rows and read the controls. Nothing is written back to
 * the list that was passed in, so the caller must read the properties after the dialog returns OK.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace zenviFen.Charge
{
    /// <summary>
    /// Edits the tariffs (prefix and price per 10 seconds), the local price and the pulse
    /// charging; the caller reads the edited values after OK.
    /// </summary>
    public class frmChargeSettings : Form
    {
        /// <summary>
        /// Column 0 holds the prefix and column 1 the price. TarifiList reads them back by these
        /// positions, not by name.
        /// </summary>
        private DataTable m_Tarifi;
        private DataGrid dgTarifi;
        private NumericUpDown numLocalPrice;
        private CheckBox chkImpuls;
        private NumericUpDown numImpulsPrice;

        public frmChargeSettings(ArrayList tarifi, double localPrice, bool chargeByImpuls, double impulsPrice)
        {
            Text = "Charge Settings";
            ClientSize = new Size(420, 400);

            m_Tarifi = new DataTable("Tarifi");
            m_Tarifi.Columns.Add("BeginsWith", typeof(string));
            m_Tarifi.Columns.Add("PricePer10Seconds", typeof(double));
            // Each element of tarifi must be a CTarifa, or the foreach cast throws. An empty list
            // gives an empty grid to fill in.
            foreach (CTarifa ct in tarifi)
                m_Tarifi.Rows.Add(ct.BeginsWith, ct.Price);

            dgTarifi = new DataGrid();
            dgTarifi.Name = "dgTarifi";
            dgTarifi.CaptionText = "Tariffs: number prefix and price per 10 seconds";
            dgTarifi.Location = new Point(10, 10);
            dgTarifi.Size = new Size(400, 250);
            dgTarifi.DataSource = m_Tarifi;
            Controls.Add(dgTarifi);

            // Rows are placed by their top in pixels: this one at 270, the check box at 295 and
            // the pulse price at 320.
            numLocalPrice = AddPrice("numLocalPrice", "Local price per 10 seconds:", localPrice, 270);

            chkImpuls = new CheckBox();
            chkImpuls.Name = "chkImpuls";
            chkImpuls.Text = "Charge by pulses";
            chkImpuls.Checked = chargeByImpuls;
            chkImpuls.Location = new Point(200, 295);
            chkImpuls.Size = new Size(200, 20);
            Controls.Add(chkImpuls);

            numImpulsPrice = AddPrice("numImpulsPrice", "Price per pulse:", impulsPrice, 320);

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.Location = new Point(250, 360);
            btnOK.Click += new EventHandler(btnOK_Click);
            Controls.Add(btnOK);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(335, 360);
            Controls.Add(btnCancel);

            // Enter runs btnOK_Click, so a pending grid edit is ended there too. Escape closes
            // with Cancel through the button's DialogResult, and the edits are simply not read.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Adds a label at x 10, 3 pixels lower so its text lines up, and a NumericUpDown at x 200
        /// on the row at top. The box shows four decimals and ranges from 0 to 1000000. Setting
        /// Value outside that range throws, so a negative or larger incoming price makes the
        /// constructor fail.
        /// </summary>
        private NumericUpDown AddPrice(string name, string text, double value, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(10, top + 3);
            label.Size = new Size(185, 20);
            Controls.Add(label);

            NumericUpDown number = new NumericUpDown();
            number.Name = name;
            number.DecimalPlaces = 4;
            number.Maximum = 1000000;
            number.Value = (decimal)value;
            number.Location = new Point(200, top);
            number.Size = new Size(120, 20);
            Controls.Add(number);
            return number;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Ends an edit still open in the grid, so that it is kept.
            BindingContext[m_Tarifi].EndCurrentEdit();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The edited tariffs, as CTarifa; a missing price counts as 0.
        /// </summary>
        public ArrayList TarifiList
        {
            get
            {
                ArrayList tarifi = new ArrayList();
                foreach (DataRow dr in m_Tarifi.Rows)
                {
                    // Rows deleted in the grid stay in the table with state Deleted, and reading
                    // their fields would throw, so they are skipped.
                    if (dr.RowState == DataRowState.Deleted)
                        continue;
                    CTarifa ct = new CTarifa();
                    // A row left without a prefix gives a CTarifa whose BeginsWith is null. For
                    // example, a row with only a price of 0.5 entered gives null and 0.5.
                    ct.BeginsWith = dr.IsNull(0) ? null : (string)dr[0];
                    ct.Price = dr.IsNull(1) ? 0 : (double)dr[1];
                    tarifi.Add(ct);
                }
                return tarifi;
            }
        }

        public double LocalPrice
        {
            get { return (double)numLocalPrice.Value; }
        }

        public bool ChagingByImpuls
        {
            get { return chkImpuls.Checked; }
        }

        public double ImpulsPrice
        {
            get { return (double)numImpulsPrice.Value; }
        }
    }
}
