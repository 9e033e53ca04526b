/*
 * Runs MainForm as the application's main window on an STA thread.
 */
using System;
using System.Windows.Forms;
using CanonHDRCaptureShared;
namespace CanonHDRCaptureGui
{
	public class AppMain
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
