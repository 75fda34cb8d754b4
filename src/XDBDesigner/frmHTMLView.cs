/*
 * Resizable window filled by a web browser. Setting URL both stores the address and starts
 * navigation to it, while reading URL gives back only the stored text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XDBDesigner
{
	/// <summary>
	/// HTML预览窗口
	/// </summary>
	public class frmHTMLView : System.Windows.Forms.Form
	{
		private System.Windows.Forms.WebBrowser myBrowser;
		private string strURL = null;

		public frmHTMLView()
		{
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.myBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// myBrowser
			// 
			this.myBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myBrowser.Name = "myBrowser";
			// 
			// frmHTMLView
			// 
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.myBrowser);
			this.Name = "frmHTMLView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "HTML预览";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 要显示的文件
		/// </summary>
		public string URL
		{
			get
			{
				return this.strURL;
			}
			set
			{
				this.strURL = value;
				this.myBrowser.Navigate(value);
			}
		}
	}
}
