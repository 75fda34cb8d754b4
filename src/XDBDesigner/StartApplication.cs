/*
 * Shows a splash dialog, opens the main form, closes the splash, then runs the message loop on the
 * main form; any startup exception is shown in a message box.
 */
using System ;
using System . Collections . Generic;
using System . Windows . Forms ;
using System . Drawing ;
using System . Data ;
namespace XDBDesigner
{
	// 启动
	public class StartApplication
	{
		[STAThread]
		private static void Main()
		{

			try
			{
				// 先开启 FLASH
				dlgFlash xdFlash = new dlgFlash() ;
				xdFlash.Show() ;
				// No message loop runs yet, so Refresh makes the splash paint now.
				xdFlash.Refresh() ;

				frmXDBDesigner xDBD = new frmXDBDesigner()  ;		// 主窗口
				xDBD.Show()  ;
				xdFlash.Close() ;

				Application.Run( xDBD)  ;	// Application.Run()的指定窗体作为主界面
			}
			catch(Exception exc)
			{
				MessageBox.Show("错误:" + exc.ToString() );
			}
		}

		private StartApplication()
		{
		}
	}
}
