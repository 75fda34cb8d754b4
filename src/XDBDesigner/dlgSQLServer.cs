/*
 * Edits a SQL Server connection string through separate server, database, user and password boxes.
 * Setting ConnectionString spreads a string over the boxes, and reading it builds a fresh string
 * from them. Checking integrated security disables the user and password boxes and leaves them out
 * of that string.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace XDBDesigner
{
	/// <summary>
	/// 编辑MS SQL Server数据库连接字符串的对话框
	/// </summary>
	public class dlgSQLServer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.TextBox txtDatabase;
		private System.Windows.Forms.CheckBox chkIntegratedSecurity;
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		/// <summary>
		/// Defaults to true, so the getter adds the prefix unless a caller turns it off.
		/// </summary>
		private bool bolUseProvider = true;

		public dlgSQLServer()
		{
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent()
		{
			this.lblServer = new System.Windows.Forms.Label();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.txtDatabase = new System.Windows.Forms.TextBox();
			this.chkIntegratedSecurity = new System.Windows.Forms.CheckBox();
			this.lblUser = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblServer.Location = new System.Drawing.Point(12, 15);
			this.lblServer.Size = new System.Drawing.Size(70, 20);
			this.lblServer.Text = "服务器";
			this.txtServer.Location = new System.Drawing.Point(90, 12);
			this.txtServer.Size = new System.Drawing.Size(190, 21);
			this.txtServer.TabIndex = 0;
			this.lblDatabase.Location = new System.Drawing.Point(12, 43);
			this.lblDatabase.Size = new System.Drawing.Size(70, 20);
			this.lblDatabase.Text = "数据库";
			this.txtDatabase.Location = new System.Drawing.Point(90, 40);
			this.txtDatabase.Size = new System.Drawing.Size(190, 21);
			this.txtDatabase.TabIndex = 1;
			this.chkIntegratedSecurity.Location = new System.Drawing.Point(90, 66);
			this.chkIntegratedSecurity.Size = new System.Drawing.Size(190, 20);
			this.chkIntegratedSecurity.TabIndex = 2;
			this.chkIntegratedSecurity.Text = "使用Windows集成验证";
			this.chkIntegratedSecurity.CheckedChanged += new System.EventHandler(this.chkIntegratedSecurity_CheckedChanged);
			this.lblUser.Location = new System.Drawing.Point(12, 95);
			this.lblUser.Size = new System.Drawing.Size(70, 20);
			this.lblUser.Text = "用户名";
			this.txtUser.Location = new System.Drawing.Point(90, 92);
			this.txtUser.Size = new System.Drawing.Size(190, 21);
			this.txtUser.TabIndex = 3;
			this.lblPassword.Location = new System.Drawing.Point(12, 123);
			this.lblPassword.Size = new System.Drawing.Size(70, 20);
			this.lblPassword.Text = "密码";
			this.txtPassword.Location = new System.Drawing.Point(90, 120);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(190, 21);
			this.txtPassword.TabIndex = 4;
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(124, 156);
			this.cmdOK.TabIndex = 5;
			this.cmdOK.Text = "确定";
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(205, 156);
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "取消";
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(296, 192);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblServer, this.txtServer, this.lblDatabase, this.txtDatabase, this.chkIntegratedSecurity,
				this.lblUser, this.txtUser, this.lblPassword, this.txtPassword, this.cmdOK, this.cmdCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgSQLServer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "打开MS SQL Server";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 为真时连接字符串前加 "Provider=SQLOLEDB;"，供OLE DB使用
		/// </summary>
		public bool UseProvider
		{
			get
			{
				return this.bolUseProvider;
			}
			set
			{
				this.bolUseProvider = value;
			}
		}

		/// <summary>
		/// 连接字符串；设置时填写各个输入框
		/// </summary>
		public string ConnectionString
		{
			get
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
				builder.DataSource = txtServer.Text;
				builder.InitialCatalog = txtDatabase.Text;
				if (chkIntegratedSecurity.Checked)
					builder.IntegratedSecurity = true;
				else
				{
					builder.UserID = txtUser.Text;
					builder.Password = txtPassword.Text;
				}
				// With UseProvider true, server "srv", database "db" and integrated security give
				// "Provider=SQLOLEDB;Data Source=srv;Initial Catalog=db;Integrated Security=True".
				return (this.bolUseProvider ? "Provider=SQLOLEDB;" : "") + builder.ConnectionString;
			}
			set
			{
				DbConnectionStringBuilder values = new DbConnectionStringBuilder();
				values.ConnectionString = value ?? "";
				// SqlConnectionStringBuilder rejects keywords it does not know, so the generic
				// builder strips the Provider prefix that the getter may add. Strings made with
				// either UseProvider setting can thus be read back.
				values.Remove("Provider");
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(values.ConnectionString);
				txtServer.Text = builder.DataSource;
				txtDatabase.Text = builder.InitialCatalog;
				chkIntegratedSecurity.Checked = builder.IntegratedSecurity;
				txtUser.Text = builder.UserID;
				txtPassword.Text = builder.Password;
			}
		}

		private void chkIntegratedSecurity_CheckedChanged(object sender, System.EventArgs e)
		{
			txtUser.Enabled = !chkIntegratedSecurity.Checked;
			txtPassword.Enabled = !chkIntegratedSecurity.Checked;
		}
	}
}
