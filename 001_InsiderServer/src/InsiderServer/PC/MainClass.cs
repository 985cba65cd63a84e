/*
 * Shows a hidden, zero-opacity ServerForm modally on an STA thread, and the process lives until
 * that form closes.
 */
using System;
using System.Windows.Forms;

namespace InsiderServer.PC
{
	static class MainClass
	{
		[STAThread]
		public static void Main (string[] args)
		{
		    new ServerForm
			{
				Visible = false,
				ShowInTaskbar = false,
				FormBorderStyle = FormBorderStyle.FixedToolWindow,
				Opacity = 0,
			}.ShowDialog();
        }
	}
}
