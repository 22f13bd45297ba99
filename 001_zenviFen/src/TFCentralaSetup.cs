/*
 * Entry point that shows one configuration form as a modal dialog.
 */
using System;
using System.Windows.Forms;


namespace zenviFen
{
	public class TFCentralaSetup
	{
		public TFCentralaSetup()
		{
		}
 
		[STAThread]
		static void Main()
		{
			zenviFen.Config.frmServiceConfig Frm = new zenviFen.Config.frmServiceConfig();
			// Blocks until the form closes, then the program exits.
			Frm.ShowDialog();
		}
	}
}
