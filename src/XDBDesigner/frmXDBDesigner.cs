/*
 * Hosts a WinForms editor for database structure diagrams, built around one DesignDBDocument. The
 * Load handler binds that document to a tree view, a design surface and a property list, and a
 * DesignerHelper carries property edits back to it. User actions arrive as toolbar clicks, menu
 * items and DesignerEvent notifications from the design control. Each handler changes the document
 * and then calls RefreshView or UpdateButtonState, so the views and the undo, redo, copy and paste
 * buttons stay in step. Documents come from XML, PDM or MDB files or a SQL Server connection, and
 * New, both open commands and form closing ask QuerySave first. The source tab serialises the
 * current element to XML, optionally runs it through an XSL file beside the executable, and can
 * save or preview the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Xsl;

using System.Data.SqlClient;

using XDesignerDom;
using XDesignerProperty;
using XDesigner.Designer;
using XDBDesignerDom;

namespace XDBDesigner
{
	/// <summary>
	/// The form holds one document at a time. After Load, handlers refill that same instance
	/// through Clear, Load or a loader rather than replacing the reference.
	/// </summary>
	public class frmXDBDesigner : System.Windows.Forms.Form 
	{
		private System.Windows.Forms.Panel pnlTool;
		private System.Windows.Forms.ImageList myImageList;
		private System.Windows.Forms.ToolBar myToolbar;
		private System.Windows.Forms.ToolBarButton btnNew;
		private System.Windows.Forms.ToolBarButton btnOpen;
		private System.Windows.Forms.ToolBarButton btnSave;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton btnCut;
		private System.Windows.Forms.ToolBarButton btnCopy;
		private System.Windows.Forms.ToolBarButton btnPaste;
		private System.Windows.Forms.ToolBarButton btnDelete;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton btnBringFront;
		private System.Windows.Forms.ToolBarButton btnSendToBack;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton btnZoomin;
		private System.Windows.Forms.ToolBarButton btnZoomout;
		private System.Windows.Forms.ToolBarButton btnClearZoom;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton btnSortAsc;
		private System.Windows.Forms.ToolBarButton btnSortDesc;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton btnDragMove;
		private System.Windows.Forms.ToolBarButton btnPoint;
		private System.Windows.Forms.ToolBarButton btnNewGroup;
		private System.Windows.Forms.ToolBarButton btnNewTable;
		private System.Windows.Forms.ToolBarButton btnNewField;
		private System.Windows.Forms.ToolBarButton btnNewLink;
		private System.Windows.Forms.CheckBox chkShowObjectName;
		private System.Windows.Forms.CheckBox chkShowObjectTitle;
		private System.Windows.Forms.RadioButton rdEditName;
		private System.Windows.Forms.RadioButton rdEditTitle;
		private System.Windows.Forms.ToolBarButton btnAbout;
		private System.Windows.Forms.ToolBarButton toolBarButton6;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Panel pnlLeft;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.TabControl myTabControl;
		private System.Windows.Forms.TabPage pageDesign;
		private XDesigner.Designer.DesignEditControl myDesignControl;
		private System.Windows.Forms.Splitter splitter2;
		private XDesignerProperty.PropertyListControl myPropertyList;
		private XDesigner.Designer.DesignTreeView myTreeView;
		private System.Windows.Forms.ToolBarButton btnUndo;
		private System.Windows.Forms.ToolBarButton btnRedo;
		private System.Windows.Forms.ToolBarButton toolBarButton7;
		private System.Windows.Forms.ContextMenu menuSave;
		private System.Windows.Forms.MenuItem menuSaveAs;
		private System.Windows.Forms.MenuItem menuSaveImage;
		private System.Windows.Forms.StatusBarPanel myStatusPanel;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.TabPage pageSource;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button cmdRefreshSource;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cboTemplateList;
		private System.Windows.Forms.Button cmdSaveSource;
		private System.Windows.Forms.TextBox txtSource;
		private System.Windows.Forms.Button cmdHTMLView;
		private System.Windows.Forms.ContextMenu menuOpen;
		private System.Windows.Forms.MenuItem menuOpenFile;
		private System.Windows.Forms.MenuItem menuOpenSQLServer;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Replaced by a fresh instance in the Load handler, so this initial instance is never the
		/// one bound to the views.
		/// </summary>
		private DesignDBDocument myDocument=new DesignDBDocument();
		/// <summary>
		/// Also recreated in the Load handler around the new document, together with its tree view
		/// and property list.
		/// </summary>
		private DesignerHelper myHelper=new DesignerHelper();

		/// <summary>
		/// Keeps the connection string last confirmed in the SQL Server dialog, even if connecting
		/// with it then failed. The dialog opens pre-filled with it on the next use; it is null
		/// until then.
		/// </summary>
		private string strLastConnectionString=null;


		public frmXDBDesigner()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器 
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
		this.components = new System.ComponentModel.Container();
		System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmXDBDesigner));
		this.pnlTool = new System.Windows.Forms.Panel();
		this.rdEditName = new System.Windows.Forms.RadioButton();
		this.chkShowObjectName = new System.Windows.Forms.CheckBox();
		this.myToolbar = new System.Windows.Forms.ToolBar();
		this.btnNew = new System.Windows.Forms.ToolBarButton();
		this.btnOpen = new System.Windows.Forms.ToolBarButton();
		this.menuOpen = new System.Windows.Forms.ContextMenu();
		this.menuOpenFile = new System.Windows.Forms.MenuItem();
		this.menuOpenSQLServer = new System.Windows.Forms.MenuItem();
		this.btnSave = new System.Windows.Forms.ToolBarButton();
		this.menuSave = new System.Windows.Forms.ContextMenu();
		this.menuSaveAs = new System.Windows.Forms.MenuItem();
		this.menuSaveImage = new System.Windows.Forms.MenuItem();
		this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
		this.btnCut = new System.Windows.Forms.ToolBarButton();
		this.btnCopy = new System.Windows.Forms.ToolBarButton();
		this.btnPaste = new System.Windows.Forms.ToolBarButton();
		this.btnDelete = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
		this.btnUndo = new System.Windows.Forms.ToolBarButton();
		this.btnRedo = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
		this.btnBringFront = new System.Windows.Forms.ToolBarButton();
		this.btnSendToBack = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
		this.btnZoomin = new System.Windows.Forms.ToolBarButton();
		this.btnZoomout = new System.Windows.Forms.ToolBarButton();
		this.btnClearZoom = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
		this.btnSortAsc = new System.Windows.Forms.ToolBarButton();
		this.btnSortDesc = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
		this.btnDragMove = new System.Windows.Forms.ToolBarButton();
		this.btnPoint = new System.Windows.Forms.ToolBarButton();
		this.btnNewGroup = new System.Windows.Forms.ToolBarButton();
		this.btnNewTable = new System.Windows.Forms.ToolBarButton();
		this.btnNewField = new System.Windows.Forms.ToolBarButton();
		this.btnNewLink = new System.Windows.Forms.ToolBarButton();
		this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
		this.btnAbout = new System.Windows.Forms.ToolBarButton();
		this.myImageList = new System.Windows.Forms.ImageList(this.components);
		this.chkShowObjectTitle = new System.Windows.Forms.CheckBox();
		this.rdEditTitle = new System.Windows.Forms.RadioButton();
		this.statusBar1 = new System.Windows.Forms.StatusBar();
		this.myStatusPanel = new System.Windows.Forms.StatusBarPanel();
		this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
		this.pnlLeft = new System.Windows.Forms.Panel();
		this.myPropertyList = new XDesignerProperty.PropertyListControl();
		this.splitter2 = new System.Windows.Forms.Splitter();
		this.myTreeView = new XDesigner.Designer.DesignTreeView();
		this.splitter1 = new System.Windows.Forms.Splitter();
		this.myTabControl = new System.Windows.Forms.TabControl();
		this.pageDesign = new System.Windows.Forms.TabPage();
		this.myDesignControl = new XDesigner.Designer.DesignEditControl();
		this.pageSource = new System.Windows.Forms.TabPage();
		this.txtSource = new System.Windows.Forms.TextBox();
		this.panel1 = new System.Windows.Forms.Panel();
		this.cmdHTMLView = new System.Windows.Forms.Button();
		this.cmdSaveSource = new System.Windows.Forms.Button();
		this.cboTemplateList = new System.Windows.Forms.ComboBox();
		this.label1 = new System.Windows.Forms.Label();
		this.cmdRefreshSource = new System.Windows.Forms.Button();
		this.pnlTool.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.myStatusPanel)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
		this.pnlLeft.SuspendLayout();
		this.myTabControl.SuspendLayout();
		this.pageDesign.SuspendLayout();
		this.pageSource.SuspendLayout();
		this.panel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// pnlTool
		// 
		this.pnlTool.Controls.Add(this.rdEditName);
		this.pnlTool.Controls.Add(this.chkShowObjectName);
		this.pnlTool.Controls.Add(this.myToolbar);
		this.pnlTool.Controls.Add(this.chkShowObjectTitle);
		this.pnlTool.Controls.Add(this.rdEditTitle);
		this.pnlTool.Dock = System.Windows.Forms.DockStyle.Top;
		this.pnlTool.Location = new System.Drawing.Point(0, 0);
		this.pnlTool.Name = "pnlTool";
		this.pnlTool.Size = new System.Drawing.Size(688, 64);
		this.pnlTool.TabIndex = 0;
		// 
		// rdEditName
		// 
		this.rdEditName.Appearance = System.Windows.Forms.Appearance.Button;
		this.rdEditName.Checked = true;
		this.rdEditName.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.rdEditName.Location = new System.Drawing.Point(200, 32);
		this.rdEditName.Name = "rdEditName";
		this.rdEditName.Size = new System.Drawing.Size(88, 24);
		this.rdEditName.TabIndex = 2;
		this.rdEditName.TabStop = true;
		this.rdEditName.Text = "编辑对象名称";
		this.rdEditName.CheckedChanged += new System.EventHandler(this.rdEditName_CheckedChanged);
		// 
		// chkShowObjectName
		// 
		this.chkShowObjectName.Appearance = System.Windows.Forms.Appearance.Button;
		this.chkShowObjectName.Checked = true;
		this.chkShowObjectName.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkShowObjectName.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.chkShowObjectName.Location = new System.Drawing.Point(8, 32);
		this.chkShowObjectName.Name = "chkShowObjectName";
		this.chkShowObjectName.Size = new System.Drawing.Size(88, 24);
		this.chkShowObjectName.TabIndex = 1;
		this.chkShowObjectName.Text = "显示对象名称";
		this.chkShowObjectName.CheckedChanged += new System.EventHandler(this.chkShowObjectName_CheckedChanged);
		// 
		// myToolbar
		// 
		this.myToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
		this.myToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					 this.btnNew,
																					 this.btnOpen,
																					 this.btnSave,
																					 this.toolBarButton1,
																					 this.btnCut,
																					 this.btnCopy,
																					 this.btnPaste,
																					 this.btnDelete,
																					 this.toolBarButton7,
																					 this.btnUndo,
																					 this.btnRedo,
																					 this.toolBarButton2,
																					 this.btnBringFront,
																					 this.btnSendToBack,
																					 this.toolBarButton3,
																					 this.btnZoomin,
																					 this.btnZoomout,
																					 this.btnClearZoom,
																					 this.toolBarButton4,
																					 this.btnSortAsc,
																					 this.btnSortDesc,
																					 this.toolBarButton5,
																					 this.btnDragMove,
																					 this.btnPoint,
																					 this.btnNewGroup,
																					 this.btnNewTable,
																					 this.btnNewField,
																					 this.btnNewLink,
																					 this.toolBarButton6,
																					 this.btnAbout});
		this.myToolbar.DropDownArrows = true;
		this.myToolbar.ImageList = this.myImageList;
		this.myToolbar.Location = new System.Drawing.Point(0, 0);
		this.myToolbar.Name = "myToolbar";
		this.myToolbar.ShowToolTips = true;
		this.myToolbar.Size = new System.Drawing.Size(688, 28);
		this.myToolbar.TabIndex = 0;
		this.myToolbar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
		this.myToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.myToolbar_ButtonClick);
		// 
		// btnNew
		// 
		this.btnNew.ImageIndex = 0;
		this.btnNew.ToolTipText = "新建";
		// 
		// btnOpen
		// 
		this.btnOpen.DropDownMenu = this.menuOpen;
		this.btnOpen.ImageIndex = 1;
		this.btnOpen.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
		this.btnOpen.ToolTipText = "打开";
		// 
		// menuOpen
		// 
		this.menuOpen.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.menuOpenFile,
																				 this.menuOpenSQLServer});
		// 
		// menuOpenFile
		// 
		this.menuOpenFile.Index = 0;
		this.menuOpenFile.Text = "打开文件";
		this.menuOpenFile.Click += new System.EventHandler(this.menuOpenFile_Click);
		// 
		// menuOpenSQLServer
		// 
		this.menuOpenSQLServer.Index = 1;
		this.menuOpenSQLServer.Text = "打开MS SQL Server";
		this.menuOpenSQLServer.Click += new System.EventHandler(this.menuOpenSQLServer_Click);
		// 
		// btnSave
		// 
		this.btnSave.DropDownMenu = this.menuSave;
		this.btnSave.ImageIndex = 3;
		this.btnSave.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
		this.btnSave.ToolTipText = "保存";
		// 
		// menuSave
		// 
		this.menuSave.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.menuSaveAs,
																				 this.menuSaveImage});
		// 
		// menuSaveAs
		// 
		this.menuSaveAs.Index = 0;
		this.menuSaveAs.Text = "另存为...";
		this.menuSaveAs.Click += new System.EventHandler(this.menuSaveAs_Click);
		// 
		// menuSaveImage
		// 
		this.menuSaveImage.Index = 1;
		this.menuSaveImage.Text = "保存为图片";
		this.menuSaveImage.Click += new System.EventHandler(this.menuSaveImage_Click);
		// 
		// toolBarButton1
		// 
		this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnCut
		// 
		this.btnCut.ImageIndex = 4;
		this.btnCut.ToolTipText = "剪切";
		// 
		// btnCopy
		// 
		this.btnCopy.ImageIndex = 5;
		this.btnCopy.ToolTipText = "复制";
		// 
		// btnPaste
		// 
		this.btnPaste.ImageIndex = 6;
		this.btnPaste.ToolTipText = "粘贴";
		// 
		// btnDelete
		// 
		this.btnDelete.ImageIndex = 7;
		this.btnDelete.ToolTipText = "删除";
		// 
		// toolBarButton7
		// 
		this.toolBarButton7.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnUndo
		// 
		this.btnUndo.ImageIndex = 8;
		this.btnUndo.ToolTipText = "撤销";
		// 
		// btnRedo
		// 
		this.btnRedo.ImageIndex = 9;
		this.btnRedo.ToolTipText = "重复操作";
		// 
		// toolBarButton2
		// 
		this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnBringFront
		// 
		this.btnBringFront.ImageIndex = 11;
		this.btnBringFront.ToolTipText = "置前";
		// 
		// btnSendToBack
		// 
		this.btnSendToBack.ImageIndex = 12;
		this.btnSendToBack.ToolTipText = "置后";
		// 
		// toolBarButton3
		// 
		this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnZoomin
		// 
		this.btnZoomin.ImageIndex = 13;
		this.btnZoomin.ToolTipText = "放大";
		// 
		// btnZoomout
		// 
		this.btnZoomout.ImageIndex = 14;
		this.btnZoomout.ToolTipText = "缩小";
		// 
		// btnClearZoom
		// 
		this.btnClearZoom.ImageIndex = 15;
		this.btnClearZoom.ToolTipText = "恢复原始大小";
		// 
		// toolBarButton4
		// 
		this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnSortAsc
		// 
		this.btnSortAsc.ImageIndex = 23;
		this.btnSortAsc.ToolTipText = "正向排序";
		// 
		// btnSortDesc
		// 
		this.btnSortDesc.ImageIndex = 24;
		this.btnSortDesc.ToolTipText = "反向排序";
		// 
		// toolBarButton5
		// 
		this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnDragMove
		// 
		this.btnDragMove.ImageIndex = 16;
		this.btnDragMove.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
		this.btnDragMove.ToolTipText = "移动";
		// 
		// btnPoint
		// 
		this.btnPoint.ImageIndex = 17;
		this.btnPoint.Pushed = true;
		this.btnPoint.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
		this.btnPoint.ToolTipText = "选择";
		// 
		// btnNewGroup
		// 
		this.btnNewGroup.ImageIndex = 18;
		this.btnNewGroup.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
		this.btnNewGroup.ToolTipText = "新增表格组";
		// 
		// btnNewTable
		// 
		this.btnNewTable.ImageIndex = 19;
		this.btnNewTable.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
		this.btnNewTable.ToolTipText = "新增表格";
		// 
		// btnNewField
		// 
		this.btnNewField.ImageIndex = 20;
		this.btnNewField.ToolTipText = "新增字段";
		// 
		// btnNewLink
		// 
		this.btnNewLink.ImageIndex = 21;
		this.btnNewLink.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
		this.btnNewLink.ToolTipText = "新增链接";
		// 
		// toolBarButton6
		// 
		this.toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
		// 
		// btnAbout
		// 
		this.btnAbout.ImageIndex = 10;
		this.btnAbout.ToolTipText = "关于";
		// 
		// myImageList
		// 
		this.myImageList.ImageSize = new System.Drawing.Size(16, 16);
		this.myImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("myImageList.ImageStream")));
		this.myImageList.TransparentColor = System.Drawing.Color.White;
		// 
		// chkShowObjectTitle
		// 
		this.chkShowObjectTitle.Appearance = System.Windows.Forms.Appearance.Button;
		this.chkShowObjectTitle.Checked = true;
		this.chkShowObjectTitle.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkShowObjectTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.chkShowObjectTitle.Location = new System.Drawing.Point(104, 32);
		this.chkShowObjectTitle.Name = "chkShowObjectTitle";
		this.chkShowObjectTitle.Size = new System.Drawing.Size(88, 24);
		this.chkShowObjectTitle.TabIndex = 1;
		this.chkShowObjectTitle.Text = "显示对象标题";
		this.chkShowObjectTitle.CheckedChanged += new System.EventHandler(this.chkShowObjectTitle_CheckedChanged);
		// 
		// rdEditTitle
		// 
		this.rdEditTitle.Appearance = System.Windows.Forms.Appearance.Button;
		this.rdEditTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.rdEditTitle.Location = new System.Drawing.Point(296, 32);
		this.rdEditTitle.Name = "rdEditTitle";
		this.rdEditTitle.Size = new System.Drawing.Size(88, 24);
		this.rdEditTitle.TabIndex = 2;
		this.rdEditTitle.Text = "编辑对象标题";
		this.rdEditTitle.CheckedChanged += new System.EventHandler(this.rdEditTitle_CheckedChanged);
		// 
		// statusBar1
		// 
		this.statusBar1.Location = new System.Drawing.Point(0, 448);
		this.statusBar1.Name = "statusBar1";
		this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					   this.myStatusPanel,
																					   this.statusBarPanel1});
		this.statusBar1.ShowPanels = true;
		this.statusBar1.Size = new System.Drawing.Size(688, 22);
		this.statusBar1.TabIndex = 1;
		this.statusBar1.Text = "statusBar1";
		// 
		// myStatusPanel
		// 
		this.myStatusPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
		this.myStatusPanel.Text = "就绪";
		this.myStatusPanel.Width = 571;
		// 
		// statusBarPanel1
		// 
		this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
		this.statusBarPanel1.Text = "数据结构设计器";
		this.statusBarPanel1.Width = 101;
		// 
		// pnlLeft
		// 
		this.pnlLeft.Controls.Add(this.myPropertyList);
		this.pnlLeft.Controls.Add(this.splitter2);
		this.pnlLeft.Controls.Add(this.myTreeView);
		this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
		this.pnlLeft.Location = new System.Drawing.Point(0, 64);
		this.pnlLeft.Name = "pnlLeft";
		this.pnlLeft.Size = new System.Drawing.Size(200, 384);
		this.pnlLeft.TabIndex = 2;
		// 
		// myPropertyList
		// 
		this.myPropertyList.AutoScroll = true;
		this.myPropertyList.AutoScrollMinSize = new System.Drawing.Size(1, 0);
		this.myPropertyList.BackColor = System.Drawing.Color.White;
		this.myPropertyList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.myPropertyList.Dock = System.Windows.Forms.DockStyle.Fill;
		this.myPropertyList.ItemHeight = 25;
		this.myPropertyList.Location = new System.Drawing.Point(0, 171);
		this.myPropertyList.Name = "myPropertyList";
		this.myPropertyList.SelectedItem = null;
		this.myPropertyList.Size = new System.Drawing.Size(200, 213);
		this.myPropertyList.TabIndex = 2;
		this.myPropertyList.AfterSetObject += new System.EventHandler(this.myPropertyList_AfterSetObject);
		this.myPropertyList.ValueChanged += new XDesignerProperty.PropertyListItemHandler(this.myPropertyList_ValueChanged);
		// 
		// splitter2
		// 
		this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
		this.splitter2.Location = new System.Drawing.Point(0, 168);
		this.splitter2.Name = "splitter2";
		this.splitter2.Size = new System.Drawing.Size(200, 3);
		this.splitter2.TabIndex = 1;
		this.splitter2.TabStop = false;
		// 
		// myTreeView
		// 
		this.myTreeView.Dock = System.Windows.Forms.DockStyle.Top;
		this.myTreeView.Document = null;
		this.myTreeView.EnableDoDragDrop = false;
		this.myTreeView.HideSelection = false;
		this.myTreeView.ImageIndex = -1;
		this.myTreeView.Indent = 14;
		this.myTreeView.Location = new System.Drawing.Point(0, 0);
		this.myTreeView.Name = "myTreeView";
		this.myTreeView.SelectedElement = null;
		this.myTreeView.SelectedImageIndex = -1;
		this.myTreeView.Size = new System.Drawing.Size(200, 168);
		this.myTreeView.TabIndex = 0;
		this.myTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.myTreeView_AfterSelect);
		this.myTreeView.DoubleClick += new System.EventHandler(this.myTreeView_DoubleClick);
		// 
		// splitter1
		// 
		this.splitter1.Location = new System.Drawing.Point(200, 64);
		this.splitter1.Name = "splitter1";
		this.splitter1.Size = new System.Drawing.Size(3, 384);
		this.splitter1.TabIndex = 3;
		this.splitter1.TabStop = false;
		// 
		// myTabControl
		// 
		this.myTabControl.Controls.Add(this.pageDesign);
		this.myTabControl.Controls.Add(this.pageSource);
		this.myTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
		this.myTabControl.Location = new System.Drawing.Point(203, 64);
		this.myTabControl.Name = "myTabControl";
		this.myTabControl.SelectedIndex = 0;
		this.myTabControl.Size = new System.Drawing.Size(485, 384);
		this.myTabControl.TabIndex = 4;
		// 
		// pageDesign
		// 
		this.pageDesign.Controls.Add(this.myDesignControl);
		this.pageDesign.Location = new System.Drawing.Point(4, 21);
		this.pageDesign.Name = "pageDesign";
		this.pageDesign.Size = new System.Drawing.Size(477, 359);
		this.pageDesign.TabIndex = 0;
		this.pageDesign.Text = "设计面板";
		// 
		// myDesignControl
		// 
		this.myDesignControl.AutoScroll = true;
		this.myDesignControl.BackColor = System.Drawing.SystemColors.Window;
		this.myDesignControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.myDesignControl.CurrentElement = null;
		this.myDesignControl.DefaultCursor = System.Windows.Forms.Cursors.Default;
		this.myDesignControl.Dock = System.Windows.Forms.DockStyle.Fill;
		this.myDesignControl.Document = null;
		this.myDesignControl.GraphicsUnit = System.Drawing.GraphicsUnit.Pixel;
		this.myDesignControl.LabelEditable = true;
		this.myDesignControl.Location = new System.Drawing.Point(0, 0);
		this.myDesignControl.Modified = false;
		this.myDesignControl.MouseDragScroll = false;
		this.myDesignControl.Name = "myDesignControl";
		this.myDesignControl.ScaleViewer = null;
		this.myDesignControl.ScrollFlag = false;
		this.myDesignControl.Size = new System.Drawing.Size(477, 359);
		this.myDesignControl.TabIndex = 0;
		this.myDesignControl.ViewAutoScrollMinSize = new System.Drawing.Size(0, 0);
		this.myDesignControl.ViewAutoScrollPosition = new System.Drawing.Point(0, 0);
		this.myDesignControl.ViewBounds = new System.Drawing.Rectangle(0, 0, 0, 0);
		this.myDesignControl.XZoomRate = 1F;
		this.myDesignControl.YZoomRate = 1F;
		this.myDesignControl.DesignerEvent += new XDesignerDom.DesignerEventHandler(this.myDesignControl_DesignerEvent);
		// 
		// pageSource
		// 
		this.pageSource.Controls.Add(this.txtSource);
		this.pageSource.Controls.Add(this.panel1);
		this.pageSource.Location = new System.Drawing.Point(4, 21);
		this.pageSource.Name = "pageSource";
		this.pageSource.Size = new System.Drawing.Size(477, 359);
		this.pageSource.TabIndex = 1;
		this.pageSource.Text = "输出代码";
		// 
		// txtSource
		// 
		this.txtSource.Dock = System.Windows.Forms.DockStyle.Fill;
		this.txtSource.Location = new System.Drawing.Point(0, 32);
		this.txtSource.Multiline = true;
		this.txtSource.Name = "txtSource";
		this.txtSource.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.txtSource.Size = new System.Drawing.Size(477, 327);
		this.txtSource.TabIndex = 1;
		this.txtSource.Text = "";
		this.txtSource.WordWrap = false;
		// 
		// panel1
		// 
		this.panel1.Controls.Add(this.cmdHTMLView);
		this.panel1.Controls.Add(this.cmdSaveSource);
		this.panel1.Controls.Add(this.cboTemplateList);
		this.panel1.Controls.Add(this.label1);
		this.panel1.Controls.Add(this.cmdRefreshSource);
		this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
		this.panel1.Location = new System.Drawing.Point(0, 0);
		this.panel1.Name = "panel1";
		this.panel1.Size = new System.Drawing.Size(477, 32);
		this.panel1.TabIndex = 0;
		// 
		// cmdHTMLView
		// 
		this.cmdHTMLView.Location = new System.Drawing.Point(333, 5);
		this.cmdHTMLView.Name = "cmdHTMLView";
		this.cmdHTMLView.TabIndex = 4;
		this.cmdHTMLView.Text = "HTML预览";
		this.cmdHTMLView.Click += new System.EventHandler(this.cmdHTMLView_Click);
		// 
		// cmdSaveSource
		// 
		this.cmdSaveSource.Location = new System.Drawing.Point(258, 5);
		this.cmdSaveSource.Name = "cmdSaveSource";
		this.cmdSaveSource.TabIndex = 3;
		this.cmdSaveSource.Text = "保存文件";
		this.cmdSaveSource.Click += new System.EventHandler(this.cmdSaveSource_Click);
		// 
		// cboTemplateList
		// 
		this.cboTemplateList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboTemplateList.Location = new System.Drawing.Point(62, 6);
		this.cboTemplateList.Name = "cboTemplateList";
		this.cboTemplateList.Size = new System.Drawing.Size(121, 20);
		this.cboTemplateList.TabIndex = 2;
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(8, 8);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(54, 17);
		this.label1.TabIndex = 1;
		this.label1.Text = "模板列表";
		// 
		// cmdRefreshSource
		// 
		this.cmdRefreshSource.Location = new System.Drawing.Point(183, 5);
		this.cmdRefreshSource.Name = "cmdRefreshSource";
		this.cmdRefreshSource.TabIndex = 0;
		this.cmdRefreshSource.Text = "刷新";
		this.cmdRefreshSource.Click += new System.EventHandler(this.cmdRefreshSource_Click);
		// 
		// frmXDBDesigner
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
		this.ClientSize = new System.Drawing.Size(688, 470);
		this.Controls.Add(this.myTabControl);
		this.Controls.Add(this.splitter1);
		this.Controls.Add(this.pnlLeft);
		this.Controls.Add(this.statusBar1);
		this.Controls.Add(this.pnlTool);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "frmXDBDesigner";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "数据结构设计器";
		this.Closing += new System.ComponentModel.CancelEventHandler(this.frmXDBDesigner_Closing);
		this.Load += new System.EventHandler(this.frmXDBDesigner_Load);
		this.pnlTool.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.myStatusPanel)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
		this.pnlLeft.ResumeLayout(false);
		this.myTabControl.ResumeLayout(false);
		this.pageDesign.ResumeLayout(false);
		this.pageSource.ResumeLayout(false);
		this.panel1.ResumeLayout(false);
		this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The template list always starts with the no-template entry at index 0. cmdRefreshSource
		/// relies on this: index 0 means raw XML, and file entries begin at index 1.
		/// </summary>
		private void frmXDBDesigner_Load(object sender, System.EventArgs e)
		{
			cboTemplateList.Items.Add("无模板");
			cboTemplateList.SelectedIndex=0;
			// Lists only .xsl files directly in the startup folder, by file name alone.
			// cmdRefreshSource rebuilds the full path from the same folder.
			string[] strFiles=Directory.GetFiles(Application.StartupPath,"*.xsl");
			if (strFiles!=null && strFiles.Length>0)
			{
				foreach (string strFileName in strFiles)
					cboTemplateList.Items.Add(Path.GetFileName(strFileName));
			}

			myDocument=new DesignDBDocument();
			myDocument.Name="NewDatabase";
			myDocument.Title="新建数据库结构定义";

			// Display flags are seeded from the checkbox and radio defaults set in
			// InitializeComponent, so the first render matches the toolbar state.
			myDocument.ShowObjectName=chkShowObjectName.Checked;
			myDocument.ShowObjectTitle=chkShowObjectTitle.Checked;
			myDocument.LabelEditNameMode=rdEditName.Checked;

			myDocument.SetCurrentElement(myDocument);

			// Set after the setup above so an untouched new document counts as unmodified and
			// QuerySave does not prompt for it.
			myDocument.Modified=false;

			// The helper is handed the tree view and property list; property edits later reach the
			// document through its UpdatePropertyValue.
			myHelper=new DesignerHelper(myDocument);
			myHelper.TreeView=myTreeView;
			myHelper.PropertyList=myPropertyList;

			myTreeView.Document=myDocument;
			myDesignControl.Document=myDocument;
			myPropertyList.SetObject(myDocument);

			RefreshView();
		}

		/// <summary>
		/// Recomputes element sizes first, so the tree, design surface and property list redraw
		/// from updated layout, then syncs the toolbar buttons. Called after changes that can
		/// affect the whole document.
		/// </summary>
		private void RefreshView()
		{
			myDocument.RefreshSize2();
			myTreeView.RefreshView();
			myDesignControl.RefreshView();
			myPropertyList.ReSetObject();

			UpdateButtonState();
		}

		#region treeview

		private void myTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Both this handler and the SelectChanged branch of the designer event check
			// Util.CheckRecursion before pushing the selection on. Each of them sets the selection
			// the other one reacts to.
			if (Util.CheckRecursion()) return;

			DesignElement element=myTreeView.SelectedElement;
			// Before switching, the previous element's parent drops its selection so its siblings
			// do not stay highlighted. This is skipped when the same element is reselected or the
			// previous one has no parent.
			if (myDocument.CurrentElement!=element && myDocument.CurrentElement!=null && myDocument.CurrentElement.Parent!=null)
				myDocument.CurrentElement.Parent.ClearSelection();

			myDocument.SetCurrentElement(element);
			element.ScrollToView();
		}
		#endregion

		#region designer event
		/// <summary>
		/// Only undo, redo, copy and paste are enabled from document state; the mode toggle buttons
		/// are managed separately by SetButtonPushed.
		/// </summary>
		private void UpdateButtonState()
		{
			btnUndo.Enabled=myDocument.UndoList.CanUndo;
			btnRedo.Enabled=myDocument.UndoList.CanRedo;

			btnCopy.Enabled=myDocument.CanCopy;
			btnPaste.Enabled=myDocument.CanPaste;
		}

		/// <summary>
		/// Dispatches on args.Style. Selection changes push the current element to the tree and
		/// property list, RefreshView redraws everything, and ResetAction returns the toolbar to
		/// pointer mode. All other styles refresh the buttons and then update the tree for the
		/// affected element.
		/// </summary>
		private void myDesignControl_DesignerEvent(object Sender, DesignerEventArgs args)
		{
			if (args.Style==DesignerEventStyles.SelectChanged)
			{
				// 选中对象改变
				if (Util.CheckRecursion()) return;
				
				UpdateButtonState();

				myTreeView.SelectedElement=myDocument.CurrentElement;
				myPropertyList.SetObject(myDocument.CurrentElement);
			}
			else if (args.Style==DesignerEventStyles.RefreshView)
			{
				RefreshView();
				// Reapplied after the tree refresh so the current element stays selected in the
				// tree.
				myTreeView.SelectedElement=myDocument.CurrentElement;
			}
			else if (args.Style==DesignerEventStyles.ResetAction)
			{
				SetButtonPushed(btnPoint);
			}
			else
			{
				UpdateButtonState();
				
				// The remaining styles need an element; events without one stop after the button
				// refresh.
				if (args.Element==null) return;
				if (args.Style==DesignerEventStyles.CreateElement)
				{
					myTreeView.AddElement(args.Element);

					// Once an element has been created, the toolbar goes back to pointer mode.
					SetButtonPushed(btnPoint);
				}
				else
				{
					// Uses the document's current element, not args.Element, for both the property
					// list and the tree update.
					if (args.Style==DesignerEventStyles.ElementPropChanged && args.Document.CurrentElement!=null)
					{
						myPropertyList.SetObject(args.Document.CurrentElement);
						myTreeView.UpdateElement(args.Document.CurrentElement);
					}

					if (args.Style==DesignerEventStyles.RemoveElement)
						myTreeView.RemoveElement(args.Element);
				}
			}
		}

		#endregion

		#region toolbar

		/// <summary>
		/// Makes the five mode buttons one exclusive group. Passing btnPoint, for example, pushes
		/// it and releases btnDragMove, btnNewGroup, btnNewTable and btnNewLink.
		/// </summary>
		private void SetButtonPushed(ToolBarButton button)
		{
			btnDragMove.Pushed=(btnDragMove==button);
			btnPoint.Pushed=(btnPoint==button);
			btnNewGroup.Pushed=(btnNewGroup==button);
			btnNewTable.Pushed=(btnNewTable==button);
			btnNewLink.Pushed=(btnNewLink==button);
		}

		/// <summary>
		/// Runs whenever the property list binds a new object. For a field element it turns the
		/// FieldType and FieldFormat entries into drop-down choices; the casts expect both items to
		/// be PropertyStringItem.
		/// </summary>
		private void myPropertyList_AfterSetObject(object sender, System.EventArgs e)
		{
			object obj=myPropertyList.BindObject;

			#region 字段定义
			if (obj is DesignDBFieldElement)
			{
				PropertyStringItem item=(PropertyStringItem)myPropertyList.Items["FieldType"];

				// SQL Server column type names offered for FieldType.
				item.ListItems=new string[]{
											   "image","text","tinyint","smallint","int",
											   "smalldatetime","real","money","datetime","float",
											   "ntext","bit","decimal","numeric","smallmoney",
											   "bigint","varbinary","varchar","binary","char",
											   "timestamp","nvarchar","nchar","sysname"};

				item=(PropertyStringItem)myPropertyList.Items["FieldFormat"];

				// Format names offered for FieldFormat, including several date and time layouts.
				item.ListItems=new string[]{
											   "String","Integer","Decimal","Double",
											   "DateTime","Base64",
											   "YYYYMMDDHHMMSS","YYYYMMDDHHMM","YYYYMMDDHH",
											   "YYYYMMDD","HHMMSS"};
			}
			#endregion
		}

		private void myPropertyList_ValueChanged(PropertyList list, PropertyListItem item)
		{
			myHelper.UpdatePropertyValue(list,item);
		}

		/// <summary>
		/// Re-reads both the name and the title flag, so the title checkbox can reuse this handler.
		/// The explicit RefreshSize2 is followed by another one inside RefreshView.
		/// </summary>
		private void chkShowObjectName_CheckedChanged(object sender, System.EventArgs e)
		{
			myDocument.ShowObjectName=chkShowObjectName.Checked;
			myDocument.ShowObjectTitle=chkShowObjectTitle.Checked;
			myDocument.RefreshSize2();
			RefreshView();
		}

		private void chkShowObjectTitle_CheckedChanged(object sender, System.EventArgs e)
		{
			// Passes null sender and args, which the shared handler never reads.
			chkShowObjectName_CheckedChanged(null,null);
		}

		/// <summary>
		/// The two radio buttons form one pair, and both handlers derive the same flag: true means
		/// labels edit the name, false the title. On a switch both fire and agree on the result.
		/// </summary>
		private void rdEditName_CheckedChanged(object sender, System.EventArgs e)
		{
			myDocument.LabelEditNameMode=rdEditName.Checked;
		}

		private void rdEditTitle_CheckedChanged(object sender, System.EventArgs e)
		{
			myDocument.LabelEditNameMode=!rdEditTitle.Checked;
		}

		#endregion

		#region File Operation
		/// <summary>
		/// Returns true when the caller may discard the current document: it is unmodified, the
		/// user chose No, or the save succeeded. Cancel, or cancelling the save dialog, returns
		/// false so the caller aborts.
		/// </summary>
		private bool QuerySave()
		{
			if (myDocument.Modified)
			{
				DialogResult result=MessageBox.Show(this,"文档已修改,是否保存?","系统提示",
					MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question);

				if (result==DialogResult.Yes)
					return SaveDocument();
				else if (result==DialogResult.No)
					return true;
				else
					return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Saves to the document's existing file name and asks for one only when it is null.
		/// Returns false only when that dialog is cancelled.
		/// </summary>
		private bool SaveDocument()
		{
			string strFileName=myDocument.FileName;

			if (strFileName==null)
			{
				using(SaveFileDialog dlg=new SaveFileDialog())
				{
					dlg.Filter="XML文件|*.xml";
					dlg.CheckPathExists=true;
					dlg.OverwritePrompt=true;
					
					if (dlg.ShowDialog(this)==DialogResult.OK)
						strFileName=dlg.FileName;
					else
						return false;
				}
			}

			myDocument.Save(strFileName);
			myDocument.Modified=false;
			// Clearing the undo history here means undo cannot step back past a save.
			if (myDocument.UndoList!=null)
				myDocument.UndoList.Clear();
			UpdateButtonState();

			return true;
		}
		#endregion

		/// <summary>
		/// The mode buttons (move, pointer, new group, new table, new link) first cancel any open
		/// label edit, so it does not carry over into the new mode.
		/// </summary>
		private void myToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button==btnNew)
			{
				if (QuerySave())
				{
					// New reuses the same document instance, emptied and given a 400 by 500 size.
					myDocument.Clear();

					myDocument.Name="NewDataStructure";
					myDocument.Title="新增数据结构";
					myDocument.Width=400;
					myDocument.Height=500;
					RefreshView();
				}
			}
			else if (e.Button==btnOpen)
			{
				// Open goes to the file menu item, which runs its own QuerySave; SQL Server
				// loading is reachable only from the drop-down.
				menuOpenFile_Click(null,null);
			}
			else if (e.Button==btnSave)
			{
				SaveDocument();
			}
			else if (e.Button==btnCut)
			{
				myDocument.Cut();
			}
			else if (e.Button==btnCopy)
			{
				myDocument.Copy();
			}
			else if (e.Button==btnPaste)
			{
				myDocument.Paste();
			}
			else if (e.Button==btnDelete)
			{
				myDocument.DeleteSelection();
			}
			else if (e.Button==btnUndo) 
			{
				// The property list is re-read after undo and redo because they can change the
				// bound element's values without a new selection.
				myDocument.UndoList.Undo();
				myPropertyList.ReSetObject();
			}
			else if (e.Button==btnRedo) 
			{
				myDocument.UndoList.Redo();
				myPropertyList.ReSetObject();
			}
			else if (e.Button==btnBringFront) 
			{
				myHelper.AlignElement(AlignActionStyle.BringToFront);
			}
			else if (e.Button==btnSendToBack) 
			{
				myHelper.AlignElement(AlignActionStyle.SendToBack);
			}
			else if (e.Button==btnZoomin)
			{
				myDesignControl.CancelLabelEdit();
				// The zoom-in and zoom-out factors are reciprocals: 4/3 × 0.75 = 1.
				myDesignControl.Zoom((float)(4.0/3.0));
			}
			else if (e.Button==btnZoomout)
			{
				myDesignControl.CancelLabelEdit();
				myDesignControl.Zoom((float)(0.75));
			}
			else if (e.Button==btnClearZoom)
			{
				myDesignControl.CancelLabelEdit();
				// Resets both axes to 1 directly instead of going through Zoom.
				myDesignControl.XZoomRate=1;
				myDesignControl.YZoomRate=1;
			}
			else if (e.Button==btnSortAsc)
			{
				DesignDBTableElement table=myDocument.CurrentTable;
				if (table!=null)
				{
					// Sorts the current table's items, ascending here and descending in the next
					// branch. The table is then resized and repainted because item order changes
					// its layout.
					table.SortChild(true,false);
					table.Resize();
					table.Invalidate();
				}
			}
			else if (e.Button==btnSortDesc)
			{
				DesignDBTableElement table=myDocument.CurrentTable;
				if (table!=null)
				{
					table.SortChild(false,false);
					table.Resize();
					table.Invalidate();
				}
			}
			else if (e.Button==btnDragMove)
			{
				SetButtonPushed(e.Button);
				myDesignControl.CancelLabelEdit();
				myDesignControl.MouseDragScroll=true;
			}
			else if (e.Button==btnPoint)
			{
				SetButtonPushed(e.Button);
				myDesignControl.CancelLabelEdit();
				myDesignControl.CancelCreateElement();
				myDesignControl.MouseDragScroll=false;
			}
			else if (e.Button==btnNewGroup)
			{
				SetButtonPushed(e.Button);
				myDesignControl.CancelLabelEdit();
				myDesignControl.MouseDragScroll=false;
				// Creation buttons only arm the document with the tag name for the element type.
				// The CreateElement designer event handled above later adds the new element to the
				// tree and restores pointer mode.
				myDocument.BeginCreateElement(myHelper.GetTagName(typeof(DesignDBTableGroupElement)));
			}
			else if (e.Button==btnNewTable)
			{
				SetButtonPushed(e.Button);
				myDesignControl.CancelLabelEdit();
				myDesignControl.MouseDragScroll=false;
				myDocument.BeginCreateElement(myHelper.GetTagName(typeof(DesignDBTableElement)));
			}
			else if (e.Button==btnNewField)
			{
				DesignDBTableElement table=myDocument.CurrentTable;
				if (table==null)
				{
					MessageBox.Show("请选择一个数据表对象");
					return;
				}

				// The field is added at once, without a creation mode. Its number is the item
				// count before insertion: a table named Orders with 3 items gets NewField3 and ID
				// Orders.NewField3.
				DesignDBFieldElement item=new DesignDBFieldElement();
				item.Name="NewField"+table.Items.Count;
				item.Title="新增字段"+table.Items.Count;
				item.ID=table.Name+"."+item.Name;
				item.FieldType="char";
				item.FieldWidth="50";
				
				table.Add(item);
				table.RefreshSize();
				RefreshView();
				myDocument.SetCurrentElement(item);

				// The insert is recorded as its own undo step, bracketed by BeginLog and EndLog.
				if (myDocument.UndoList!=null)
				{
					myDocument.UndoList.BeginLog();
					myDocument.UndoList.AddInsert(item);
					myDocument.UndoList.EndLog();
				}
				myDocument.Modified=true;
			}
			else if (e.Button==btnNewLink)
			{
				SetButtonPushed(e.Button);
				myDesignControl.CancelLabelEdit();
				myDesignControl.MouseDragScroll=false;
				// Links are armed with the document itself and an extra true argument, unlike
				// groups and tables.
				myDocument.BeginCreateElement(myHelper.GetTagName(typeof(DesignDBFieldLinkElement)),
					myDocument,true);
			}
			else if (e.Button==btnAbout)
			{
				using(dlgAbout dlg=new dlgAbout())
				{
					dlg.ShowDialog(this);
				}
			}

			// Every toolbar click ends with a view update and a button-state refresh. Only the
			// "no table selected" path returns early.
			myDocument.UpdateView();
			UpdateButtonState();
		}

		/// <summary>
		/// Picks the loader by extension, compared trimmed and upper-cased so .pdm and .PDM both
		/// match. PDM and MDB files go through DBDocumentLoader; anything else is read as the
		/// document's own XML. A null or missing path returns without a message.
		/// </summary>
		private void OpenDocument(string strFileName)
		{
			if (strFileName==null || !File.Exists(strFileName)) return;

			Status="正在加载文件...";
			this.Cursor=Cursors.WaitCursor;
			// Forces a repaint so the status text and wait cursor appear before the load blocks
			// the UI thread.
			this.Update();

			string strTemp=strFileName.Trim().ToUpper();

			try
			{
				if (strTemp.EndsWith(".PDM"))
				{
					DBDocumentLoader loader=new DBDocumentLoader(myDocument);
					loader.LoadFromPDMFile(strFileName);
				
					myDocument.Modified=false;
					RefreshView();
				}
				else if (strTemp.EndsWith(".MDB"))
				{
					DBDocumentLoader loader=new DBDocumentLoader(myDocument);
					loader.LoadFromMDB(strFileName);
				
					myDocument.Modified=false;
					RefreshView();
				}
				else
				{
					myDocument.Load(strFileName);
					myDocument.Modified=false;
					RefreshView();
				}
			}
			catch(Exception ext)
			{
				// A file that does not load leaves an empty document with no file name, not a
				// partly loaded one that a save would write over the last file.
				myDocument.Clear();
				RefreshView();
				this.Cursor=Cursors.Default;
				Status="加载文件失败 "+strFileName;
				MessageBox.Show(this,"加载文件失败:"+ext.Message,"系统提示",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			this.Cursor=Cursors.Default;

			// The table count is read from AllTables after loading.
			Status="成功加载文件 "+strFileName+" 共显示数据表 "+myDocument.AllTables.Count+" 张";
		}


		/// <summary>
		/// Always asks for a target file, without consulting the stored FileName. Like
		/// SaveDocument, it clears the modified flag and the undo history afterwards.
		/// </summary>
		private void menuSaveAs_Click(object sender, System.EventArgs e)
		{			
			using(SaveFileDialog dlg=new SaveFileDialog())
			{
				dlg.Filter="XML文件|*.xml";
				dlg.OverwritePrompt=true;
				dlg.CheckPathExists=true;

				if (dlg.ShowDialog(this)==DialogResult.OK)
				{
					myDocument.Save(dlg.FileName);
					myDocument.Modified=false;
					if (myDocument.UndoList!=null)
						myDocument.UndoList.Clear();
					UpdateButtonState();

					Status="成功保存到文件 "+dlg.FileName;
				}
			}
		}

		private void menuSaveImage_Click(object sender, System.EventArgs e)
		{			
			using(SaveFileDialog dlg=new SaveFileDialog())
			{
				dlg.Filter="PNG图片文件|*.png";
				dlg.OverwritePrompt=true;
				dlg.CheckPathExists=true;

				if (dlg.ShowDialog(this)==DialogResult.OK)
				{
					// Renders the current element, which need not be the whole document. Design
					// mode is switched off for the render and restored in finally, so a failed
					// render or save still returns the editor to design mode.
					ElementImageBuilder builder=new ElementImageBuilder(myDocument.CurrentElement);
					try
					{
						myDocument.DesignMode=false;
						using(Bitmap image=builder.CreateBMP(1.0f,10,false))
							image.Save(dlg.FileName,ImageFormat.Png);
						Status="成功保存图片到文件 "+dlg.FileName;
					}
					finally
					{
						myDocument.DesignMode=true;
					}
				}
			}
		}

		/// <summary>
		/// Wraps the first, stretching status bar panel, which handlers use for progress and result
		/// messages.
		/// </summary>
		private string Status
		{
			get
			{
				return myStatusPanel.Text;
			}
			set
			{
				myStatusPanel.Text=value;
			}
		}

		/// <summary>
		/// Serialises only the current element, into a fresh XmlDocument whose root has the
		/// element's tag name. CompressXMLProperty is false only for the duration of this ToXML
		/// call.
		/// </summary>
		private void cmdRefreshSource_Click(object sender, System.EventArgs e)
		{
			DesignElement element=myDocument.CurrentElement;
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateElement(element.TagName));
			
			myDocument.CompressXMLProperty=false;
			element.ToXML(doc.DocumentElement);
			myDocument.CompressXMLProperty=true;

			string strOutput="";
			// Index 0 is the no-template entry, so only indices 1 and up name XSL files. The
			// selected text is resolved against the startup folder where Load found it.
			if (cboTemplateList.SelectedIndex>=1)
			{
				string strTemplateFile=Path.Combine(Application.StartupPath,cboTemplateList.Text);

				XslTransform xslt=new XslTransform();
				xslt.Load(strTemplateFile);

				StringWriter sw=new StringWriter();
				xslt.Transform(doc,null,sw,null);
				sw.Close();

				strOutput=sw.ToString();
			}
			else
			{
				StringWriter sw=new StringWriter();
				// Without a template the raw XML is shown. Saving through a StringWriter makes the
				// XML declaration state UTF-16, because that is the writer's encoding.
				doc.Save(sw);
				sw.Close();
				
				strOutput=sw.ToString();
			}

			txtSource.Text=strOutput;

			Status="共显示 "+strOutput.Length+" 个字符";
		}

		private void cmdSaveSource_Click(object sender, System.EventArgs e)
		{
			using(SaveFileDialog dlg=new SaveFileDialog())
			{
				dlg.OverwritePrompt=true;
				dlg.CheckPathExists=true;

				if (dlg.ShowDialog(this)==DialogResult.OK)
				{
					// Writes with code page 936 whatever the text contains; cmdHTMLView uses the
					// same encoding for its preview file.
					using (StreamWriter writer=new StreamWriter(dlg.FileName,false,System.Text.Encoding.GetEncoding(936)))
					{
						writer.Write(txtSource.Text);
						writer.Close();
					}

					Status="成功保存文本到文件 "+dlg.FileName;
				}
			}
		}

		private void cmdHTMLView_Click(object sender, System.EventArgs e)
		{
			// Each preview overwrites the same temp.htm in the startup folder, and the HTML view
			// then loads it by path.
			string strTempFile=Path.Combine(Application.StartupPath,"temp.htm");

			using (StreamWriter writer=new StreamWriter(strTempFile,false,System.Text.Encoding.GetEncoding(936)))
			{
				writer.Write(txtSource.Text);
				writer.Close();
			}

			using(frmHTMLView dlg=new frmHTMLView())
			{
				dlg.URL=strTempFile;
				dlg.ShowDialog(this);
			}
		}

		private void menuOpenFile_Click(object sender, System.EventArgs e)
		{			
			// Unsaved changes are settled first; cancelling that prompt aborts the open before any
			// file is chosen.
			if (!QuerySave()) return;

			using(OpenFileDialog dlg=new OpenFileDialog())
			{
				// The first filter entry combines the three formats OpenDocument distinguishes.
				dlg.Filter="XML文件,PDM文件,MDB数据库文件|*.xml;*.pdm;*.mdb|所有文件|*.*";
				dlg.CheckFileExists=true;

				if (dlg.ShowDialog(this)==DialogResult.OK)
					OpenDocument(dlg.FileName);
			}
		}

		private void menuOpenSQLServer_Click(object sender, System.EventArgs e)
		{
			if (!QuerySave()) return;

			using(dlgSQLServer dlg=new dlgSQLServer())
			{
				// UseProvider is turned off, and the string the dialog returns goes straight into
				// SqlConnection.
				dlg.ConnectionString=strLastConnectionString;
				dlg.UseProvider=false;
				
				if (dlg.ShowDialog(this)==DialogResult.OK)
				{
					strLastConnectionString=dlg.ConnectionString;

					DBDocumentLoader loader=new DBDocumentLoader(myDocument);
					// The connection is opened before loading and is disposed by the using block
					// even if the load throws; a failed connection or query is reported.
					try
					{
						using(SqlConnection conn=new SqlConnection())
						{
							conn.ConnectionString=dlg.ConnectionString;
							conn.Open();
							// The loader reads the schema through the open connection and returns
							// the field count shown in the status bar.
							int intFieldCount=loader.LoadFromSQLServer(conn);

							myDocument.Modified=false;
							RefreshView();
							Status="成功分析SQLSERVER数据库,加载字段信息 "+intFieldCount+" 个";
						}
					}
					catch(Exception ext)
					{
						MessageBox.Show(this,"分析SQLSERVER数据库失败:"+ext.Message,"系统提示",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
			}
		}

		private void myTreeView_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-clicking flashes only field elements on the design surface; other selections
			// are ignored.
			if (myTreeView.SelectedElement is DesignDBFieldElement)
				myDesignControl.FlashElement(myTreeView.SelectedElement);
		}

		/// <summary>
		/// Closing is cancelled when QuerySave returns false, that is, when the user chose Cancel
		/// or dismissed the save dialog.
		/// </summary>
		private void frmXDBDesigner_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!QuerySave())
				e.Cancel=true;
		}
	}
}
