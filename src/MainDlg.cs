/*
 * Shows the instruments a DeviceMonitor reports, lets the user edit and send a selected device's
 * LAN settings, drive its identify LED, add or remove manual entries and start VISA shell
 * commands. Monitor changes reach the list view through DeviceListChanged and UpdateDeviceList,
 * which stores each DeviceSettings in its row's Tag. The selected row feeds the property grid, and
 * UpdateControls derives button states from the grid's object, so the grid must be updated before
 * it. Three timers drive periodic refresh (60 s), a single refresh after a send (1 s) and a
 * 250/750 ms tick that redraws the list. Errors and info from both sources end up in the status
 * bar queue.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Agilent.SyntheticGUI.CustomControls;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscovery.VISAShell;

namespace Agilent.Synthetic.DeviceDiscoveryGUI
{
	public class MainDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelDevices;
		private System.Windows.Forms.Panel panelList;
		private System.Windows.Forms.Panel panelProps;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Label lblDevices;
		private System.Windows.Forms.Label lblProps;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnContinuousUpdate;
		private System.Windows.Forms.StatusBarPanel sbpMain;
		private System.Windows.Forms.ListView lvDevices;
		private Agilent.Synthetic.DeviceDiscovery.DeviceMonitor monitor;
		private PropertyGrid pgLANSettings;
		private CustomMenuItem mnuFileExit;
		private Timer tmrRefreshHoldoff;
		private Timer tmrUpdateAfterSend;
		private CustomMenuItem mnuHelp;
		private CustomMenuItem mnuHelpAbout;
		private Panel panelSendButton;
		private Button btnSendSettings;
		private Button btnAddDeviceManually;
		private StatusBarPanel sbpErrors;
		private CustomStatusBar statusBar;

		/// <summary>
		/// Raises this form's own messages; its OnError goes to HandleError, so RaiseError and
		/// RaiseInfo text lands in the status bar queue.
		/// </summary>
		private ErrorCreator Errors = new ErrorCreator();
		private CustomMenuItem mnuFile;
		private MainMenu mainMenu;
		private StatusBarErrorQueue statusBarErrorQueue;
		/// <summary>
		/// Toggled only by the continuous refresh button; UpdateControls reads it for the button
		/// label and status text.
		/// </summary>
		private bool continuousUpdating = false;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Subitem indexes taken from Columns.Add in the constructor; UpdateDeviceList indexes
		/// SubItems with them, so the add order fixes their meaning.
		/// </summary>
		private int colName, colModel, colSerial, colIP, colMAC, colIdent;
		private ContextMenu mnuDeviceMenu;
		private Button btnToggleIdent;
		private ImageList imgIcons;
		private Timer tmrIdentBlink;
		private Button btnTempIdent;

		/// <summary>
		/// Reversed is a flag bit above every column value, so OR-ing it on flips the order and
		/// masking it off recovers the column, e.g. Name|Reversed = 257 and 257 &amp; ~256 = 1.
		/// </summary>
		private enum Columns:int { Name= 1, Model=2, Serial=3, IP=4, MAC=5, Ident=6, Reversed=256 }
		/// <summary>
		/// May carry the Reversed bit; passed to a new ColumnSorter on every list rebuild.
		/// </summary>
		private Columns sortingColumn = Columns.MAC;
		/// <summary>
		/// Created once on first use, so the reference comparisons of subitem fonts against it stay
		/// valid between rebuilds.
		/// </summary>
		private Font ItalicFont;

		public MainDlg()
		{
			InitializeComponent();

			//Add Error handling
			Errors.OnError += new ErrorEventHandler(HandleError);

			// Handlers are attached before StartMonitor so errors and list changes raised during
			// startup are not missed.
			monitor = new Agilent.Synthetic.DeviceDiscovery.DeviceMonitor();
			monitor.DeviceListChanged += new EventHandler(monitor_DeviceListChanged);
			monitor.OnError += new ErrorEventHandler(HandleError);

			// The add order Name, Model, Serial, IP, MAC, Ident must match the Columns enum order,
			// because a column click maps its index to an enum value by position.
			lvDevices.Columns.Clear();
			colName = lvDevices.Columns.Add("Name", 130, HorizontalAlignment.Left).Index;
			colModel = lvDevices.Columns.Add("Model", 60, HorizontalAlignment.Left).Index;
			colSerial = lvDevices.Columns.Add("Serial Number", 80, HorizontalAlignment.Left).Index;
			colIP = lvDevices.Columns.Add("IP Address", 100, HorizontalAlignment.Left).Index;
			colMAC = lvDevices.Columns.Add("MAC Address", 100, HorizontalAlignment.Left).Index;
			// A width of -2 makes the ListView size this column to its header.
			colIdent = lvDevices.Columns.Add("Ident LED", -2, HorizontalAlignment.Left).Index;

			// A start failure is only reported; construction carries on and the list may stay
			// empty.
			if (!monitor.StartMonitor(1000)) // broadcast every 1000 ms
			{
				Errors.RaiseError("Could not start monitoring");
			}

			RefreshDevices();

			// Sleeps total 100 ms plus 100, 120, 140, 160 and 180 ms over at most five retries;
			// the loop ends early once the list view holds a row.
			System.Threading.Thread.Sleep(100);
			for (int tryCount = 0; tryCount < 5 && lvDevices.Items.Count == 0; tryCount++)
			{
				System.Threading.Thread.Sleep(100 + 20*tryCount); //see if we can get a device, total wait is about 3 seconds
				RefreshDevices();
			}

			UpdateControls();
			// The VISA shell command set is prepared before the context menu or double-click can
			// ask it for commands.
			VISAShellCommands.UpdateVISAShell();
			tmrIdentBlink.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Hide();
			if( disposing )
			{
				// The monitor is not in components, so it is stopped here only on explicit
				// disposal.
				monitor.StopMonitor();

				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainDlg));
			this.statusBar = new Agilent.SyntheticGUI.CustomControls.CustomStatusBar();
			this.sbpMain = new System.Windows.Forms.StatusBarPanel();
			this.sbpErrors = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuFile = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuFileExit = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuHelp = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.mnuHelpAbout = new Agilent.SyntheticGUI.CustomControls.CustomMenuItem();
			this.panelMain = new System.Windows.Forms.Panel();
			this.panelDevices = new System.Windows.Forms.Panel();
			this.panelList = new System.Windows.Forms.Panel();
			this.lvDevices = new System.Windows.Forms.ListView();
			this.mnuDeviceMenu = new System.Windows.Forms.ContextMenu();
			this.lblDevices = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panelProps = new System.Windows.Forms.Panel();
			this.pgLANSettings = new System.Windows.Forms.PropertyGrid();
			this.panelSendButton = new System.Windows.Forms.Panel();
			this.btnToggleIdent = new System.Windows.Forms.Button();
			this.btnSendSettings = new System.Windows.Forms.Button();
			this.lblProps = new System.Windows.Forms.Label();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.btnAddDeviceManually = new System.Windows.Forms.Button();
			this.btnContinuousUpdate = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.imgIcons = new System.Windows.Forms.ImageList(this.components);
			this.tmrRefreshHoldoff = new System.Windows.Forms.Timer(this.components);
			this.tmrUpdateAfterSend = new System.Windows.Forms.Timer(this.components);
			this.statusBarErrorQueue = new Agilent.SyntheticGUI.CustomControls.StatusBarErrorQueue();
			this.tmrIdentBlink = new System.Windows.Forms.Timer(this.components);
			this.btnTempIdent = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrors)).BeginInit();
			this.panelMain.SuspendLayout();
			this.panelDevices.SuspendLayout();
			this.panelList.SuspendLayout();
			this.panelProps.SuspendLayout();
			this.panelSendButton.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 381);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpMain,
																						 this.sbpErrors});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(629, 22);
			this.statusBar.TabIndex = 0;
			this.statusBar.Text = "statusBar";
			// 
			// sbpMain
			// 
			this.sbpMain.Text = "Ready";
			this.sbpMain.Width = 150;
			// 
			// sbpErrors
			// 
			this.sbpErrors.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpErrors.Width = 463;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mnuFile,
																					 this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.ImageIndex = -1;
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuFileExit});
			this.mnuFile.OwnerDraw = true;
			this.mnuFile.Text = "File";
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.ImageIndex = -1;
			this.mnuFileExit.Index = 0;
			this.mnuFileExit.OwnerDraw = true;
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.ImageIndex = -1;
			this.mnuHelp.Index = 1;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuHelpAbout});
			this.mnuHelp.OwnerDraw = true;
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.ImageIndex = -1;
			this.mnuHelpAbout.Index = 0;
			this.mnuHelpAbout.OwnerDraw = true;
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.panelDevices);
			this.panelMain.Controls.Add(this.panelButtons);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.DockPadding.Left = 2;
			this.panelMain.DockPadding.Right = 2;
			this.panelMain.DockPadding.Top = 2;
			this.panelMain.Location = new System.Drawing.Point(0, 0);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(629, 381);
			this.panelMain.TabIndex = 1;
			// 
			// panelDevices
			// 
			this.panelDevices.Controls.Add(this.panelList);
			this.panelDevices.Controls.Add(this.splitter1);
			this.panelDevices.Controls.Add(this.panelProps);
			this.panelDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelDevices.Location = new System.Drawing.Point(2, 2);
			this.panelDevices.Name = "panelDevices";
			this.panelDevices.Size = new System.Drawing.Size(625, 339);
			this.panelDevices.TabIndex = 1;
			// 
			// panelList
			// 
			this.panelList.Controls.Add(this.lvDevices);
			this.panelList.Controls.Add(this.lblDevices);
			this.panelList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelList.Location = new System.Drawing.Point(0, 0);
			this.panelList.Name = "panelList";
			this.panelList.Size = new System.Drawing.Size(371, 339);
			this.panelList.TabIndex = 0;
			// 
			// lvDevices
			// 
			this.lvDevices.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvDevices.ContextMenu = this.mnuDeviceMenu;
			this.lvDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDevices.FullRowSelect = true;
			this.lvDevices.HideSelection = false;
			this.lvDevices.Location = new System.Drawing.Point(0, 16);
			this.lvDevices.MultiSelect = false;
			this.lvDevices.Name = "lvDevices";
			this.lvDevices.Size = new System.Drawing.Size(371, 323);
			this.lvDevices.TabIndex = 0;
			this.lvDevices.View = System.Windows.Forms.View.Details;
			this.lvDevices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvDevices_KeyDown);
			this.lvDevices.Click += new System.EventHandler(this.lvDevices_Click);
			this.lvDevices.DoubleClick += new System.EventHandler(this.lvDevices_DoubleClick);
			this.lvDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDevices_ColumnClick);
			this.lvDevices.SelectedIndexChanged += new System.EventHandler(this.lvDevices_SelectedIndexChanged);
			// 
			// mnuDeviceMenu
			// 
			this.mnuDeviceMenu.Popup += new System.EventHandler(this.mnuDeviceMenu_Popup);
			// 
			// lblDevices
			// 
			this.lblDevices.BackColor = System.Drawing.SystemColors.ControlDark;
			this.lblDevices.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblDevices.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDevices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDevices.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblDevices.Location = new System.Drawing.Point(0, 0);
			this.lblDevices.Name = "lblDevices";
			this.lblDevices.Size = new System.Drawing.Size(371, 16);
			this.lblDevices.TabIndex = 1;
			this.lblDevices.Text = "Devices";
			this.lblDevices.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(371, 0);
			this.splitter1.MinExtra = 150;
			this.splitter1.MinSize = 200;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 339);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// panelProps
			// 
			this.panelProps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelProps.Controls.Add(this.pgLANSettings);
			this.panelProps.Controls.Add(this.panelSendButton);
			this.panelProps.Controls.Add(this.lblProps);
			this.panelProps.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelProps.Location = new System.Drawing.Point(375, 0);
			this.panelProps.Name = "panelProps";
			this.panelProps.Size = new System.Drawing.Size(250, 339);
			this.panelProps.TabIndex = 1;
			// 
			// pgLANSettings
			// 
			this.pgLANSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pgLANSettings.BackColor = System.Drawing.SystemColors.Control;
			this.pgLANSettings.CommandsVisibleIfAvailable = true;
			this.pgLANSettings.LargeButtons = false;
			this.pgLANSettings.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.pgLANSettings.Location = new System.Drawing.Point(-1, 16);
			this.pgLANSettings.Name = "pgLANSettings";
			this.pgLANSettings.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.pgLANSettings.Size = new System.Drawing.Size(250, 249);
			this.pgLANSettings.TabIndex = 0;
			this.pgLANSettings.Text = "PropertyGrid";
			this.pgLANSettings.ToolbarVisible = false;
			this.pgLANSettings.ViewBackColor = System.Drawing.SystemColors.Window;
			this.pgLANSettings.ViewForeColor = System.Drawing.Color.FromArgb(((System.Byte)(1)), ((System.Byte)(1)), ((System.Byte)(1)));
			// 
			// panelSendButton
			// 
			this.panelSendButton.Controls.Add(this.btnTempIdent);
			this.panelSendButton.Controls.Add(this.btnToggleIdent);
			this.panelSendButton.Controls.Add(this.btnSendSettings);
			this.panelSendButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelSendButton.DockPadding.All = 4;
			this.panelSendButton.Location = new System.Drawing.Point(0, 263);
			this.panelSendButton.Name = "panelSendButton";
			this.panelSendButton.Size = new System.Drawing.Size(248, 74);
			this.panelSendButton.TabIndex = 3;
			// 
			// btnToggleIdent
			// 
			this.btnToggleIdent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.btnToggleIdent.Location = new System.Drawing.Point(115, 38);
			this.btnToggleIdent.Name = "btnToggleIdent";
			this.btnToggleIdent.Size = new System.Drawing.Size(128, 32);
			this.btnToggleIdent.TabIndex = 4;
			this.btnToggleIdent.Text = "&Toggle Identify LED";
			this.btnToggleIdent.Click += new System.EventHandler(this.btnToggleIdent_Click);
			// 
			// btnSendSettings
			// 
			this.btnSendSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.btnSendSettings.Location = new System.Drawing.Point(4, 4);
			this.btnSendSettings.Name = "btnSendSettings";
			this.btnSendSettings.Size = new System.Drawing.Size(239, 32);
			this.btnSendSettings.TabIndex = 3;
			this.btnSendSettings.Text = "&Send Settings";
			this.btnSendSettings.Click += new System.EventHandler(this.btnSendSettings_Click);
			// 
			// lblProps
			// 
			this.lblProps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblProps.BackColor = System.Drawing.SystemColors.ControlDark;
			this.lblProps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblProps.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblProps.Location = new System.Drawing.Point(-1, -1);
			this.lblProps.Name = "lblProps";
			this.lblProps.Size = new System.Drawing.Size(250, 17);
			this.lblProps.TabIndex = 2;
			this.lblProps.Text = "LAN Settings";
			this.lblProps.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.btnAddDeviceManually);
			this.panelButtons.Controls.Add(this.btnContinuousUpdate);
			this.panelButtons.Controls.Add(this.btnUpdate);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtons.Location = new System.Drawing.Point(2, 341);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(625, 40);
			this.panelButtons.TabIndex = 0;
			// 
			// btnAddDeviceManually
			// 
			this.btnAddDeviceManually.Location = new System.Drawing.Point(312, 4);
			this.btnAddDeviceManually.Name = "btnAddDeviceManually";
			this.btnAddDeviceManually.Size = new System.Drawing.Size(152, 32);
			this.btnAddDeviceManually.TabIndex = 2;
			this.btnAddDeviceManually.Text = "&Add Device Manually";
			this.btnAddDeviceManually.Click += new System.EventHandler(this.btnAddDeviceManually_Click);
			// 
			// btnContinuousUpdate
			// 
			this.btnContinuousUpdate.Location = new System.Drawing.Point(152, 4);
			this.btnContinuousUpdate.Name = "btnContinuousUpdate";
			this.btnContinuousUpdate.Size = new System.Drawing.Size(152, 32);
			this.btnContinuousUpdate.TabIndex = 1;
			this.btnContinuousUpdate.Text = "&Continuous Refresh";
			this.btnContinuousUpdate.Click += new System.EventHandler(this.btnContinuousUpdate_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(0, 4);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(144, 32);
			this.btnUpdate.TabIndex = 0;
			this.btnUpdate.Text = "&Refresh List";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// imgIcons
			// 
			this.imgIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imgIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));
			this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tmrRefreshHoldoff
			// 
			this.tmrRefreshHoldoff.Interval = 60000;
			this.tmrRefreshHoldoff.Tick += new System.EventHandler(this.tmrRefreshHoldoff_Tick);
			// 
			// tmrUpdateAfterSend
			// 
			this.tmrUpdateAfterSend.Interval = 1000;
			this.tmrUpdateAfterSend.Tick += new System.EventHandler(this.tmrUpdateAfterSend_Tick);
			// 
			// statusBarErrorQueue
			// 
			this.statusBarErrorQueue.IdleMessage = "";
			this.statusBarErrorQueue.StatusBarPanel = this.sbpErrors;
			// 
			// tmrIdentBlink
			// 
			this.tmrIdentBlink.Interval = 250;
			this.tmrIdentBlink.Tick += new System.EventHandler(this.tmrIdentBlink_Tick);
			// 
			// btnTempIdent
			// 
			this.btnTempIdent.Location = new System.Drawing.Point(4, 38);
			this.btnTempIdent.Name = "btnTempIdent";
			this.btnTempIdent.Size = new System.Drawing.Size(108, 32);
			this.btnTempIdent.TabIndex = 5;
			this.btnTempIdent.Text = "&5 Second Identify";
			this.btnTempIdent.Click += new System.EventHandler(this.btnTempIdent_Click);
			// 
			// MainDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(629, 403);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "MainDlg";
			this.Text = "Synthetic Instrument Finder";
			this.SizeChanged += new System.EventHandler(this.MainDlg_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrors)).EndInit();
			this.panelMain.ResumeLayout(false);
			this.panelDevices.ResumeLayout(false);
			this.panelList.ResumeLayout(false);
			this.panelProps.ResumeLayout(false);
			this.panelSendButton.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainDlg());
		}

		private void MainDlg_SizeChanged(object sender, System.EventArgs e)
		{
			int btnHorizPad = 4;
			// Two 4 px gaps are taken out and the rest split three ways; at width 625, (625 - 8) /
			// 3 = 205, giving Lefts 0, 209 and 418 and 2 px left over from integer division.
			int btnWidth = (panelButtons.Width - 2*btnHorizPad)/3;
			btnUpdate.Left = 0;
			btnUpdate.Width = btnWidth;
			btnContinuousUpdate.Left = btnUpdate.Right + btnHorizPad;
			btnContinuousUpdate.Width = btnWidth;
			btnAddDeviceManually.Left = btnContinuousUpdate.Right + btnHorizPad;
			btnAddDeviceManually.Width = btnWidth;
		}

		private void monitor_DeviceListChanged(object sender, EventArgs e)
		{
			// The list is rebuilt before the controls so UpdateControls sees the grid object the
			// rebuild selected.
			UpdateDeviceList();
			UpdateControls();
		}

		private void RefreshDevices()
		{
			//Refresh device list
			monitor.Update(2000);
			Errors.RaiseInfo("Refreshed List");
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			RefreshDevices();
		}

		/// <summary>
		/// Returns the first selected row's Tag, or null when nothing is selected or the Tag is not
		/// a DeviceSettings; MultiSelect is off, so at most one row is selected.
		/// </summary>
		private DeviceSettings GetSelectedDeviceSettings()
		{
			DeviceSettings deviceSettings = null;
			// Determine the selected item, if exists
			if (lvDevices.SelectedItems.Count != 0)
			{
				object tagObj = lvDevices.SelectedItems[0].Tag;
				if (tagObj is DeviceSettings)
					deviceSettings = (DeviceSettings) tagObj;
			}

			return deviceSettings;
		}

		private void UpdatePropGrid()
		{
			// The grid gets the same object as the row's Tag, so edits change that DeviceSettings
			// in place until Send Settings is pressed.
			pgLANSettings.SelectedObject = GetSelectedDeviceSettings();
		}

		private void lvDevices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//Refresh the property grid
			UpdatePropGrid();

			UpdateControls();
		}

		private void btnSendSettings_Click(object sender, System.EventArgs e)
		{
			DeviceSettings selectedDeviceSettings = GetSelectedDeviceSettings();

			if (selectedDeviceSettings != null)
			{
				// The grid and list are redrawn at once, then the one-shot timer asks the monitor
				// again a second later.
				selectedDeviceSettings.SendSettings();
				UpdatePropGrid();
				UpdateDeviceList();
				tmrUpdateAfterSend.Start();
			}
		}

		private void btnToggleIdent_Click(object sender, System.EventArgs e)
		{
			DeviceSettings selectedDeviceSettings = GetSelectedDeviceSettings();

			if (selectedDeviceSettings != null)
			{
				// Redrawing the list changes the Ident column between blank and "On", which counts
				// as a change, so UpdateControls also relabels the button.
				selectedDeviceSettings.IdentifyOn = !selectedDeviceSettings.IdentifyOn;
				UpdateDeviceList();
				UpdatePropGrid();
			}
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnContinuousUpdate_Click(object sender, System.EventArgs e)
		{
			//make sure we have an initial refresh
			RefreshDevices();

			continuousUpdating = !continuousUpdating;
			if (continuousUpdating)
			{
				// The holdoff interval is 60000 ms, so continuous mode queries the monitor once a
				// minute.
				tmrRefreshHoldoff.Start();
			} 
			else
			{
				tmrRefreshHoldoff.Stop();
			}
			UpdateControls();
		}

		private void UpdateControls()
		{
			if (continuousUpdating)
			{
				btnContinuousUpdate.Text = "Stop &Continuous Refresh";
				sbpMain.Text = "Continuous Refresh";
			}
			else
			{	
				btnContinuousUpdate.Text = "&Continuous Refresh";
				sbpMain.Text = "Manual Refresh";
			}

			// Reads the grid, not the list, so UpdatePropGrid must run first; with no selection
			// the two identify buttons keep their last enabled state.
			if (pgLANSettings.SelectedObject != null && pgLANSettings.SelectedObject is DeviceSettings)
			{
				DeviceSettings deviceSettings = (DeviceSettings) pgLANSettings.SelectedObject;
				btnSendSettings.Enabled = true;
				// During a temporary identify both identify buttons stay disabled until a later
				// call sees TempIdentifyActive false.
				btnTempIdent.Enabled = !deviceSettings.TempIdentifyActive;
				btnToggleIdent.Enabled = !deviceSettings.TempIdentifyActive;
				btnToggleIdent.Text = deviceSettings.IdentifyOn ? "Turn Off Ident LED" : "Turn On Ident LED";
			}
			else
			{
				btnSendSettings.Enabled = false;
				btnToggleIdent.Text = "Turn On Ident LED";
			}
		}

		private void tmrRefreshHoldoff_Tick(object sender, System.EventArgs e)
		{
			RefreshDevices();
		}

		/// <summary>
		/// Orders DeviceSettings for ArrayList.Sort. With Reversed set the operands are swapped,
		/// which reverses the MAC tie-break as well.
		/// </summary>
		class ColumnSorter : IComparer
		{
			Columns col = Columns.MAC;

			public ColumnSorter(Columns column) 
			{
				col = column;
			}

			public int Compare(object x, object y)
			{
				if (x is DeviceSettings && y is DeviceSettings)
				{
					DeviceSettings sA;
					DeviceSettings sB;
					int val = 0;

					if ((col & Columns.Reversed) != Columns.Reversed)
					{
						sA = (DeviceSettings) x;
						sB = (DeviceSettings) y;
					} 
					else
					{
						sA = (DeviceSettings) y;
						sB = (DeviceSettings) x;
					}

					switch (col & ~Columns.Reversed) 
					{
						// Devices with the LED on sort after those with it off; equal states fall
						// to the MAC tie-break.
						case Columns.Ident:
							if (sA.IdentifyOn == sB.IdentifyOn)
								break;
							if (sA.IdentifyOn)
								return 1;
							return -1;
						case Columns.IP:
							// Only ReceivedSettings carry a current IP. When just one side has
							// one, it sorts first. When neither has one, the MAC tie-break below
							// orders them.
							if (sA is ReceivedSettings && sB is ReceivedSettings)
								val = ((ReceivedSettings) sA).CurrentIP.ToString().CompareTo(((ReceivedSettings) sB).CurrentIP.ToString());
							else
							{
								if (sA is ReceivedSettings)
									return -1;
								else if (sB is ReceivedSettings)
									return 1;
							}
							break;
						// Placed before MAC so any value without a case of its own, such as 0,
						// sorts by MAC.
						default: //fall through to MAC
						case Columns.MAC:
							val = sA.MAC.ToString().CompareTo(sB.MAC.ToString());
							break;
						case Columns.Model:
							// Lower-casing makes Model, Name and Serial compare
							// case-insensitively; a null string here throws.
							val = sA.Model.ToLower().CompareTo(sB.Model.ToLower());
							break;
						case Columns.Name:
							val = sA.Name.ToLower().CompareTo(sB.Name.ToLower());
							break;
						case Columns.Serial:
							val = sA.SerialNumber.ToLower().CompareTo(sB.SerialNumber.ToLower());
							break;
					}
					// Ties on the chosen column are broken by MAC text, so equal rows keep the
					// same order from one rebuild to the next.
					if (val == 0)
						val = sA.MAC.ToString().CompareTo(sB.MAC.ToString());
					return val;
				} 
				else
					return (x.ToString().CompareTo(y.ToString()));
			}
		}

		private void lvDevices_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			Columns oldCol = sortingColumn;

			// GetValues returns values in ascending order (Name, Model, Serial, IP, MAC, Ident,
			// Reversed), so column 3 gives IP.
			sortingColumn = (Columns) Enum.GetValues(typeof(Columns)).GetValue(e.Column);

			// Clicking the sorted column again flips Reversed: IP (4) becomes 260, and a third
			// click returns it to 4; another column always starts ascending.
			if (sortingColumn == (oldCol & ~Columns.Reversed))
			{
				if ((oldCol & Columns.Reversed) == Columns.Reversed)
					sortingColumn &= ~Columns.Reversed;
				else
					sortingColumn |= Columns.Reversed;
			}

			UpdateDeviceList();
		}

		/// <summary>
		/// Reuses rows by position and writes only text or fonts that differ. BeginUpdate is called
		/// on the first change only, and EndUpdate, grid and control refresh run only if something
		/// changed, so the frequent blink ticks cost little when nothing moves.
		/// </summary>
		private void UpdateDeviceList()
		{
			int index = 0;
			bool updated = false;
			Font NormalFont = lvDevices.Font;
			// The italic font is made once, so the reference comparisons against it below hold
			// between calls.
			if (ItalicFont == null)
				ItalicFont = new Font(NormalFont.Name, NormalFont.Size, FontStyle.Italic);

			DeviceSettings currentSelection = GetSelectedDeviceSettings();

			// Sorts a copy so the monitor's own collection is not reordered.
			ArrayList deviceArray = new ArrayList(monitor.Devices);
			deviceArray.Sort(new ColumnSorter(sortingColumn));
			foreach (DeviceSettings deviceSettings in deviceArray)
			{
				ListViewItem lvItem;
				//see if we need to add a new item
				if (lvDevices.Items.Count <= index)
				{
					if (!updated)
					{
						updated = true;
						lvDevices.BeginUpdate();
					}
					// The name plus five blank subitems gives the six cells colName to colIdent
					// index; per-subitem fonts only show with UseItemStyleForSubItems off.
					lvItem = lvDevices.Items.Add(deviceSettings.Name);
					lvItem.UseItemStyleForSubItems = false;
					for (int i = 0; i < 5; i++)
						lvItem.SubItems.Add(""); //add new blank subitems
				} 
				else
				{
					lvItem = lvDevices.Items[index];
				}

				// update the items
				if (deviceSettings.Name.Equals("*"))
				{
					if (lvItem.SubItems[colName].Text != "Unknown")
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colName].Text = "Unknown";
					}
					if (lvItem.SubItems[colName].Font != ItalicFont)
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colName].Font = ItalicFont;
					}
				} 
				else 
				{
					if (lvItem.SubItems[colName].Text != deviceSettings.Name)
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colName].Text = deviceSettings.Name;
					}
					if (lvItem.SubItems[colName].Font != NormalFont)
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colName].Font = NormalFont;
					}
				}

				// set the IP
				if (deviceSettings is ReceivedSettings)
				{
					if (lvItem.SubItems[colIP].Text != ((ReceivedSettings) deviceSettings).CurrentIP.ToString())
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colIP].Text = ((ReceivedSettings) deviceSettings).CurrentIP.ToString();
					}
					if (lvItem.SubItems[colIP].Font != NormalFont)
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colIP].Font = NormalFont;
					}
				} 
				else 
				{
					if (lvItem.SubItems[colIP].Text != "Unknown")
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colIP].Text = "Unknown";
					}
					if (lvItem.SubItems[colIP].Font != ItalicFont)
					{
						if (!updated)
						{
							updated = true;
							lvDevices.BeginUpdate();
						}
						lvItem.SubItems[colIP].Font = ItalicFont;
					}
				}

				// set other fields
				if (lvItem.SubItems[colMAC].Text != deviceSettings.MAC.ToString())
				{
					if (!updated)
					{
						updated = true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[colMAC].Text = deviceSettings.MAC.ToString();
				}

				if (lvItem.SubItems[colModel].Text != deviceSettings.Model)
				{
					if (!updated)
					{
						updated = true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[colModel].Text = deviceSettings.Model;
				}

				if (lvItem.SubItems[colSerial].Text != deviceSettings.SerialNumber)
				{
					if (!updated)
					{
						updated = true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[colSerial].Text = deviceSettings.SerialNumber;
				}

				// A temporary identify takes precedence over the steady LED state in the text
				// shown.
				string idtxt = "";
				if (deviceSettings.TempIdentifyActive)
					idtxt = "5 sec";
				else if (deviceSettings.IdentifyOn)
					idtxt = "On";
				
				if (lvItem.SubItems[colIdent].Text != idtxt)
				{
					if (!updated)
					{
						updated = true;
						lvDevices.BeginUpdate();
					}
					lvItem.SubItems[colIdent].Text = idtxt;
				}

   		        // Set on every pass because sorting can move a different device into this row.
   		        lvItem.Tag = deviceSettings;

				index++;
			}

			// Drops surplus rows when fewer devices remain than rows.
			while (lvDevices.Items.Count > index)
			{
				if (!updated)
				{
					updated = true;
					lvDevices.BeginUpdate();
				}
				lvDevices.Items.RemoveAt(index);
			}

			// Re-selects by MAC text because sorting or removal may have moved the device to
			// another row.
			if (currentSelection != null)
			{
				foreach (ListViewItem lvItem in lvDevices.Items)
				{
					if (lvItem.Tag is DeviceSettings)
					{
						DeviceSettings deviceSettings = (DeviceSettings) lvItem.Tag;
						if (deviceSettings.MAC.ToString().Equals(currentSelection.MAC.ToString()))
						{
							if (lvItem.Selected)
								break;
							if (!updated)
							{
								updated = true;
								lvDevices.BeginUpdate();
							}
							lvItem.Selected = true;
							break;
						}
					}
				}
			}

			// Selects the first row when nothing is selected, so the grid always has a device if
			// any exist.
			if (lvDevices.Items.Count > 0 && lvDevices.SelectedItems.Count == 0 && !lvDevices.Items[0].Selected)
			{
				if (!updated)
				{
					updated = true;
					lvDevices.BeginUpdate();
				}
				lvDevices.Items[0].Selected = true;
			}
				
			if (updated)
			{
				lvDevices.EndUpdate();
				UpdatePropGrid();
				UpdateControls();
			}
		}

		private void tmrUpdateAfterSend_Tick(object sender, System.EventArgs e)
		{
			// Stopped after its first tick, so each send produces a single delayed refresh.
			RefreshDevices();
			tmrUpdateAfterSend.Stop();
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show( this, "Agilent Synthetic Instrument Finder\r\n\r\n" +
				"GUI Version:\t\t" + VersionInfo.Version + "\r\n" +
				"Device Finder Version:\t" + Agilent.Synthetic.DeviceDiscovery.VersionInfo.Version + "\r\n\r\n" +
				"Copyright © 2006 Agilent Technologies, Inc.",
				"About Sythetic Instrument Finder", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void btnAddDeviceManually_Click(object sender, System.EventArgs e)
		{
			monitor.AddManual();
		}
	
		private void HandleError(object sender, ErrorEventArgs e)
		{
			// Shared by Errors and the monitor; the error level is passed as text.
			statusBarErrorQueue.AddError(sender, e.Level.ToString(), e.Message);
		}

		private void mnuDeviceMenu_Popup(object sender, System.EventArgs e)
		{
			// Rebuilt on every popup from the current selection, with enabled states copied from
			// the buttons so menu and buttons agree.
			mnuDeviceMenu.MenuItems.Clear();
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			if (deviceSettings != null)
			{
				//add temporary ident button
				MenuItem mnuIdentTemp = new MenuItem("&5 Second Identify");
				mnuIdentTemp.Enabled = btnTempIdent.Enabled;
				mnuIdentTemp.Click += new EventHandler(btnTempIdent_Click);
				mnuDeviceMenu.MenuItems.Add(mnuIdentTemp);
				
				// add ident toggle
				MenuItem mnuIdentToggle = new MenuItem(deviceSettings.IdentifyOn?"Turn &Identify LED Off":"Turn &Identify LED On");
				mnuIdentToggle.Enabled = btnToggleIdent.Enabled;
				mnuIdentToggle.Click += new EventHandler(btnToggleIdent_Click);
				mnuDeviceMenu.MenuItems.Add(mnuIdentToggle);

				// add visa shell stuff
				if (deviceSettings is ReceivedSettings)
				{
					bool added = false;
					ReceivedSettings r = (ReceivedSettings) deviceSettings;
					foreach (VISAShellCommand visaShellCommand in VISAShellCommands.ShellCommands(deviceSettings.Model))
					{
						if (!added)
						{
							added = true;
							mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
						}
						MenuItem visaItem = new MenuItem(visaShellCommand.Action);
						// The IP and model are bound when the menu opens, not when the item is
						// clicked.
						visaItem.Click += visaShellCommand.ExecuteDelegate(r.CurrentIP.ToString(), r.Model);
						mnuDeviceMenu.MenuItems.Add(visaItem);
					}
					if (added)
						mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
					MenuItem mnuCopyVISAIP = new MenuItem("&Copy VISA Address to Clipboard (IP Address)");
					mnuCopyVISAIP.Click += new EventHandler(mnuCopyVISAIP_Click);
					mnuDeviceMenu.MenuItems.Add(mnuCopyVISAIP);
					MenuItem mnuCopyVISAHostname = new MenuItem("&Copy VISA Address to Clipboard (Hostname)");
					mnuCopyVISAHostname.Click += new EventHandler(mnuCopyVISAHostname_Click);
					mnuDeviceMenu.MenuItems.Add(mnuCopyVISAHostname);
				}
				// Only manual entries offer removal, matching RemoveSelectedDevice.
				if (deviceSettings is ManualSettings)
				{
					mnuDeviceMenu.MenuItems.Add(new MenuItem("-"));
					MenuItem mnuDelete = new MenuItem("&Remove Device");
					mnuDelete.Click += new EventHandler(mnuRemove_Click);
					mnuDeviceMenu.MenuItems.Add(mnuDelete);
				}
			}
		}

		private void RemoveSelectedDevice()
		{
			//if the device is a manual // is it is generally removable
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			// Other device kinds are ignored, so Delete does nothing for them.
			if (deviceSettings != null && deviceSettings is ManualSettings)
				monitor.RemoveManual((ManualSettings) deviceSettings);
		}

		private void lvDevices_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Delete removes a manual entry, F5 refreshes, Space starts a 5000 ms identify.
			if (e.KeyCode == Keys.Delete)
			{
				RemoveSelectedDevice();
			}
			else if (e.KeyCode == Keys.F5)
			{
				RefreshDevices();
			}
			else if (e.KeyCode == Keys.Space)
			{
				DeviceSettings deviceSettings = GetSelectedDeviceSettings();
				if (deviceSettings != null)
					deviceSettings.TempIdentify(5000);
			}
		}

		private void mnuRemove_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedDevice();
		}

		private void mnuCopyVISAIP_Click(object sender, System.EventArgs e)
		{
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			if (deviceSettings != null && deviceSettings is ReceivedSettings)
			{
				string ip = ((ReceivedSettings) deviceSettings).CurrentIP.ToString();
				string visaAddress = "TCPIP0::" + ip + "::inst0::instr";
				Clipboard.SetDataObject(visaAddress, true);
			}
		}

		private void mnuCopyVISAHostname_Click(object sender, System.EventArgs e)
		{
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			if (deviceSettings != null && deviceSettings is ReceivedSettings)
			{
				string hostname = ((ReceivedSettings) deviceSettings).CurrentHostname;
				string visaAddress = "TCPIP0::" + hostname + "::inst0::instr";
				Clipboard.SetDataObject(visaAddress, true);
			}
		}

		/// <summary>
		/// Phase flag only for the blink timer; it alternates 250 ms and 750 ms intervals, one
		/// cycle per second.
		/// </summary>
		private bool identLEDOn = true;
		private void tmrIdentBlink_Tick(object sender, System.EventArgs e)
		{
			// Stopping before changing Interval and starting again makes the new interval take
			// effect for the next tick.
			tmrIdentBlink.Stop();
			identLEDOn = !identLEDOn;
			if (identLEDOn)
			{
				tmrIdentBlink.Interval = 250;
			} 
			else
			{
				tmrIdentBlink.Interval = 750;
			}
			tmrIdentBlink.Start();
			// Each tick redraws the list, which is how "5 sec" clears and the identify buttons
			// come back after a temporary identify ends.
			UpdateDeviceList();
		}

		private void btnTempIdent_Click(object sender, System.EventArgs e)
		{
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();

			if (deviceSettings != null)
			{
				deviceSettings.TempIdentify(5000);
				// Disabled at once rather than waiting for the next redraw; UpdateControls
				// re-enables them once TempIdentifyActive is false.
				btnTempIdent.Enabled = false;
				btnToggleIdent.Enabled = false;
			}
		}

		private void lvDevices_Click(object sender, System.EventArgs e)
		{
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			if (deviceSettings != null)
			{
				// Ctrl+click toggles the LED and Alt+click starts a 5000 ms identify; the list
				// shows the change on the next blink tick.
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
					deviceSettings.IdentifyOn = !deviceSettings.IdentifyOn;
				else if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt)
				{
					deviceSettings.TempIdentify(5000);
				}
			}
		}

		private void lvDevices_DoubleClick(object sender, System.EventArgs e)
		{
			DeviceSettings deviceSettings = GetSelectedDeviceSettings();
			try 
			{
				if (deviceSettings != null && deviceSettings is ReceivedSettings)
				{
					ReceivedSettings rs = (ReceivedSettings) deviceSettings;
					// Runs the model's default shell command against the current IP; any exception
					// is caught and ignored, so a failure shows nothing.
					VISAShellCommand visaShellCommand = VISAShellCommands.DefaultCommand(deviceSettings.Model);
					EventHandler defaultDelegate = visaShellCommand.ExecuteDelegate(rs.CurrentIP.ToString(), rs.Model);
					defaultDelegate(this, EventArgs.Empty);
				}
			} 
			catch(Exception)
			{
				// fail silently
			}
		}
	}
}
