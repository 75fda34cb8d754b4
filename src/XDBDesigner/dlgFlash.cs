/*
 * Borderless splash window, centred on screen and kept off the taskbar, filled by one bold white
 * startup message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XDBDesigner
{
	/// <summary>
	/// 启动画面，在主窗口建好之前显示
	/// </summary>
	public class dlgFlash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTitle;

		public dlgFlash()
		{
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblTitle.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Text = "数据结构设计器\r\n正在启动...";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dlgFlash
			// 
			this.BackColor = System.Drawing.Color.FromArgb(58,110,165);
			this.ClientSize = new System.Drawing.Size(320, 120);
			this.Controls.Add(this.lblTitle);
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "dlgFlash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "数据结构设计器";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
