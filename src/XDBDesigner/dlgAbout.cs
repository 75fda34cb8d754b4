/*
 * Fixed about box whose single OK button answers both Enter and Escape, so either key closes it
 * with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XDBDesigner
{
	/// <summary>
	/// 关于对话框
	/// </summary>
	public class dlgAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.Button cmdOK;

		public dlgAbout()
		{
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Location = new System.Drawing.Point(16, 16);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(264, 64);
			this.lblText.Text = "数据结构设计器\r\n\r\n设计数据库的表、字段和表之间的关系。";
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(205, 88);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 0;
			this.cmdOK.Text = "确定";
			// 
			// dlgAbout
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(296, 124);
			this.Controls.Add(this.lblText);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "关于";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
