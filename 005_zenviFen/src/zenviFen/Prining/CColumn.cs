/*
 * Print settings for one DataTable column. CDataSetPrinter skips any column whose Name is still
 * Default.
 */
using System.Drawing;

namespace zenviFen.Prining
{
    public class CColumn
    {
        public const string DEFAULT_COLUMN = "Default";

        public StringAlignment Alignement;
        public string Name = DEFAULT_COLUMN;
        public string DisplayName = "Default";
        public int Width = 25;
        public string Format = "";

        public CColumn()
        {
        }
    }
}
