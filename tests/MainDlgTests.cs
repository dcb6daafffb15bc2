/*
 * Drives the device finder window end to end. Each test builds a fresh MainDlg and an
 * InstrumentStub that answers from a background thread. The tests reach the window's private
 * fields and handlers by reflection, then check the list, grid, menus and status bar against what
 * the stub holds. The constructor waits for three listed devices and Dispose closes the window and
 * the stub. Parallel runs are off because every test binds the same port and drives one UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscoveryGUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of ../shared/JOBS.md, through MainDlg against the instrument stand-in on the
/// port of this project's App.config. Needs DISPLAY set to a running X server.
/// </summary>
public class MainDlgTests : IDisposable
{
	/// <summary>
	/// The stub listens only here on loopback; if the configured port differs, discovery gets no
	/// replies and the constructor's wait ends with an empty list.
	/// </summary>
	public const int Port = 50515;
	private InstrumentStub stub;
	private readonly MainDlg dlg;

	public MainDlgTests()
	{
		// The stub starts first so it is already listening when the window's monitor begins
		// sending discovery requests.
		StartStub();
		dlg = new MainDlg();
		dlg.Show();
		// The window stops waiting at the first reply; the tests start with all three listed.
		Pump(() => { Get<DeviceMonitor>("monitor").Update(2000); return List.Items.Count == 3; });
	}

	public void Dispose()
	{
		dlg.Dispose();
		// Closing the stub's socket makes Run return on its receive thread, which frees the port
		// for the next test.
		stub.Stop();
	}

	private void StartStub()
	{
		stub = new InstrumentStub(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instruments.txt"), Port);
		// Run loops until Stop, so it gets its own background thread that cannot keep the test
		// process alive.
		Thread thread = new Thread(stub.Run);
		thread.IsBackground = true;
		thread.Start();
	}

	private T Get<T>(string field)
	{
		// A wrong field name makes GetField return null, and the call then throws instead of
		// failing an assertion.
		return (T) typeof(MainDlg).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
	}

	private void Call(string method, params object[] args)
	{
		typeof(MainDlg).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, args);
	}

	/// <summary>
	/// Runs the message loop in 20 ms steps until done holds or time runs out, then checks once
	/// more so a condition met on the last step still counts; the default 3000 ms allows about 150
	/// passes.
	/// </summary>
	public static bool Pump(Func<bool> done, int milliseconds = 3000)
	{
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		return done();
	}

	private ListView List
	{
		get { return Get<ListView>("lvDevices"); }
	}

	private string Cell(int row, int column)
	{
		return List.Items[row].SubItems[column].Text;
	}

	/// <summary>
	/// Column 4 holds the MAC; a manual device without one matches "", and -1 means no row.
	/// </summary>
	private int RowOf(string mac)
	{
		foreach (ListViewItem item in List.Items)
			if (item.SubItems[4].Text == mac)
				return item.Index;
		return -1;
	}

	private void Select(int row)
	{
		List.Items[row].Selected = true;
		// Lets the window handle the selection before a test reads the grid's selected object.
		Application.DoEvents();
	}

	private void Edit(string property, string value)
	{
		object device = Get<PropertyGrid>("pgLANSettings").SelectedObject;
		// Goes through TypeDescriptor as the PropertyGrid does, so the setter's checks apply and a
		// refused value throws.
		TypeDescriptor.GetProperties(device)[property].SetValue(device, value);
	}

	private string StubValue(int instrument, string key)
	{
		// Takes the same lock Run holds while applying messages, so the read does not race a SET.
		lock (stub.Instruments)
			return stub.Instruments[instrument][key];
	}

	[Fact]
	public void StartListsTheAnsweringDevicesAndSelectsTheFirst()
	{
		string[] headers = { "Name", "Model", "Serial Number", "IP Address", "MAC Address", "Ident LED" };
		for (int i = 0; i < headers.Length; i++)
			Assert.Equal(headers[i], List.Columns[i].Text);
		Assert.Equal("File", dlg.Menu.MenuItems[0].Text);
		Assert.Equal("&Help", dlg.Menu.MenuItems[1].Text);
		Assert.Equal(3, List.Items.Count);
		Assert.True(List.Items[0].Selected);
		Assert.Equal("Manual Refresh", Get<StatusBarPanel>("sbpMain").Text);
		Assert.True(Get<System.Windows.Forms.Timer>("tmrIdentBlink").Enabled);
	}

	[Fact]
	public void RefreshDropsSilentDevicesAndBringsThemBack()
	{
		stub.Stop();
		// Waits past two seconds so the devices' last replies are older than a 2000 ms silence
		// limit when the refresh runs.
		Thread.Sleep(2200);
		Get<Button>("btnUpdate").PerformClick();
		Assert.Empty(List.Items);
		Assert.True(Pump(() => Get<StatusBarPanel>("sbpErrors").Text.Contains("Refreshed List"), 8000));

		// A new stub binds the same port; F5 is sent on each pass until all three devices answer
		// again.
		StartStub();
		Assert.True(Pump(() => { Call("lvDevices_KeyDown", List, new KeyEventArgs(Keys.F5)); return List.Items.Count == 3; }));
	}

	[Fact]
	public void ContinuousRefreshToggles()
	{
		Button button = Get<Button>("btnContinuousUpdate");
		button.PerformClick();
		Assert.Equal("Stop &Continuous Refresh", button.Text);
		Assert.Equal("Continuous Refresh", Get<StatusBarPanel>("sbpMain").Text);
		System.Windows.Forms.Timer timer = Get<System.Windows.Forms.Timer>("tmrRefreshHoldoff");
		Assert.True(timer.Enabled);
		Assert.Equal(60000, timer.Interval);

		button.PerformClick();
		Assert.Equal("&Continuous Refresh", button.Text);
		Assert.Equal("Manual Refresh", Get<StatusBarPanel>("sbpMain").Text);
		Assert.False(timer.Enabled);
	}

	[Fact]
	public void ColumnClickSortsAndASecondClickReverses()
	{
		Call("lvDevices_ColumnClick", List, new ColumnClickEventArgs(0));
		Assert.Equal(new[] { "Power Supply", "Signal Generator", "Spectrum Analyzer" }, new[] { Cell(0, 0), Cell(1, 0), Cell(2, 0) });
		Call("lvDevices_ColumnClick", List, new ColumnClickEventArgs(0));
		Assert.Equal(new[] { "Spectrum Analyzer", "Signal Generator", "Power Supply" }, new[] { Cell(0, 0), Cell(1, 0), Cell(2, 0) });

		// Devices added by hand have no IP: sorting on IP orders them by MAC, both ways.
		Get<Button>("btnAddDeviceManually").PerformClick();
		Get<Button>("btnAddDeviceManually").PerformClick();
		// Devices lists manual entries before discovered ones, so indices 0 and 1 are the two just
		// added; their MACs are set in reverse order so insertion order cannot pass the check.
		DeviceSettings[] devices = Get<DeviceMonitor>("monitor").Devices;
		devices[0].MAC = "00-30-D3-90-00-02";
		devices[1].MAC = "00-30-D3-90-00-01";
		// Ascending, the devices without an IP follow the three discovered rows (rows 3 and 4);
		// descending, they lead.
		Call("lvDevices_ColumnClick", List, new ColumnClickEventArgs(3));
		Assert.Equal(new[] { "00-30-D3-90-00-01", "00-30-D3-90-00-02" }, new[] { Cell(3, 4), Cell(4, 4) });
		Call("lvDevices_ColumnClick", List, new ColumnClickEventArgs(3));
		Assert.Equal(new[] { "00-30-D3-90-00-02", "00-30-D3-90-00-01" }, new[] { Cell(0, 4), Cell(1, 4) });
	}

	[Fact]
	public void GridShowsTheSelectedDevicesSettings()
	{
		Select(RowOf("00-30-D3-20-00-02"));
		ReceivedSettings device = (ReceivedSettings) Get<PropertyGrid>("pgLANSettings").SelectedObject;
		Assert.Equal("127.0.0.12", device.CurrentIP.ToString());
		Assert.Equal("sa200-lab1", device.CurrentHostname);
		Assert.True(device.DHCP);
		// CurrentIP has only a getter, while IPAddress has a validating setter.
		Assert.True(TypeDescriptor.GetProperties(device)["CurrentIP"].IsReadOnly);
		Assert.False(TypeDescriptor.GetProperties(device)["IPAddress"].IsReadOnly);
	}

	[Fact]
	public void SendSettingsReachesTheDeviceAndTheListShowsIt()
	{
		int row = RowOf("00-30-D3-10-00-01");
		Select(row);
		// An octet of 300 is above 255, so CheckIP refuses the value.
		Assert.ThrowsAny<Exception>(() => Edit("IPAddress", "127.0.0.300"));
		Edit("IPAddress", "127.0.0.99");
		Get<Button>("btnSendSettings").PerformClick();

		// The row is looked up again on each pass because the reply may move it.
		Assert.True(Pump(() => RowOf("00-30-D3-10-00-01") >= 0 && Cell(RowOf("00-30-D3-10-00-01"), 3) == "127.0.0.99"));
		Assert.Equal("127.0.0.99", StubValue(0, "ip"));
	}

	[Fact]
	public void IdentifyButtonSwitchesTheLed()
	{
		Button button = Get<Button>("btnToggleIdent");
		button.PerformClick();
		Assert.Equal("On", Cell(0, 5));
		Assert.Equal("Turn Off Ident LED", button.Text);
		Assert.True(Pump(() => StubValue(0, "ident") == "1"));

		button.PerformClick();
		Assert.Equal("", Cell(0, 5));
		Assert.True(Pump(() => StubValue(0, "ident") == "0"));
	}

	[Fact]
	public void FiveSecondIdentifyDisablesTheButtonsUntilItEnds()
	{
		Get<Button>("btnTempIdent").PerformClick();
		Assert.False(Get<Button>("btnTempIdent").Enabled);
		Assert.False(Get<Button>("btnToggleIdent").Enabled);
		Assert.True(Pump(() => Cell(0, 5) == "5 sec"));
		Assert.True(Pump(() => stub.Changes.Exists(change => change.EndsWith("LED blinking for 5000 ms"))));

		// The 6000 ms wait covers the 5000 ms blink plus some margin.
		Assert.True(Pump(() => Get<Button>("btnTempIdent").Enabled && Get<Button>("btnToggleIdent").Enabled, 6000));
		Assert.Equal("", Cell(0, 5));
	}

	[Fact]
	public void ManualDeviceReachesTheDeviceWithItsMac()
	{
		Get<Button>("btnAddDeviceManually").PerformClick();
		Assert.Equal(4, List.Items.Count);
		int row = RowOf("");
		Assert.Equal("Unknown", Cell(row, 0));
		Assert.Equal("Unknown", Cell(row, 3));

		Select(row);
		// The MAC comes first, because SendSettings refuses to send while it is empty.
		Edit("MAC", "00-30-D3-30-00-03");
		Edit("IPAddress", "127.0.0.77");
		Get<Button>("btnSendSettings").PerformClick();
		// SET names the MAC, so only the stub's third instrument changes and the first keeps its
		// address.
		Assert.True(Pump(() => StubValue(2, "ip") == "127.0.0.77"));
		Assert.Equal("127.0.0.11", StubValue(0, "ip"));
	}

	[Fact]
	public void DeleteRemovesOnlyManualDevices()
	{
		Get<Button>("btnAddDeviceManually").PerformClick();
		Select(RowOf(""));
		Call("lvDevices_KeyDown", List, new KeyEventArgs(Keys.Delete));
		Assert.Equal(3, List.Items.Count);

		Select(0);
		// A discovered device survives Delete.
		Call("lvDevices_KeyDown", List, new KeyEventArgs(Keys.Delete));
		Assert.Equal(3, List.Items.Count);
	}

	[Fact]
	public void DeviceMenuRunsTheModelsCommandsAndCopiesVisaAddresses()
	{
		// The file is removed first so the pump waits for a fresh write.
		File.Delete("shell-trace.txt");
		Select(RowOf("00-30-D3-10-00-01"));
		ContextMenu menu = Get<ContextMenu>("mnuDeviceMenu");
		Call("mnuDeviceMenu_Popup", menu, EventArgs.Empty);
		string[] texts = new string[menu.MenuItems.Count];
		for (int i = 0; i < texts.Length; i++)
			texts[i] = menu.MenuItems[i].Text;
		Assert.Equal(new[] { "&5 Second Identify", "Turn &Identify LED On", "-", "Trace", "-",
			"&Copy VISA Address to Clipboard (IP Address)", "&Copy VISA Address to Clipboard (Hostname)" }, texts);

		menu.MenuItems[3].PerformClick();
		Assert.True(Pump(() => File.Exists("shell-trace.txt") && File.ReadAllText("shell-trace.txt").Length > 0));
		// The command's {ip}, {model} and {visa} placeholders are filled from the selected device.
		Assert.Equal("127.0.0.11 SG-100 TCPIP0::127.0.0.11::inst0::instr", File.ReadAllText("shell-trace.txt").Trim());

		menu.MenuItems[6].PerformClick();
		Assert.Equal("TCPIP0::sg100-lab1::inst0::instr", Clipboard.GetText());
		menu.MenuItems[5].PerformClick();
		Assert.Equal("TCPIP0::127.0.0.11::inst0::instr", Clipboard.GetText());
	}

	[Fact]
	public void DoubleClickRunsTheModelsDefaultCommand()
	{
		File.Delete("shell-trace.txt");
		Select(RowOf("00-30-D3-20-00-02"));
		Call("lvDevices_DoubleClick", List, EventArgs.Empty);
		Assert.True(Pump(() => File.Exists("shell-trace.txt") && File.ReadAllText("shell-trace.txt").Length > 0));
		Assert.Equal("SA 127.0.0.12", File.ReadAllText("shell-trace.txt").Trim());
	}

	[Fact]
	public void MessagesReachTheStatusBarOneAfterAnother()
	{
		ErrorCreator errors = Get<ErrorCreator>("Errors");
		errors.RaiseError("first");
		errors.RaiseInfo("second");
		StatusBarPanel panel = Get<StatusBarPanel>("sbpErrors");
		// The wait is long because messages queued earlier can each hold the panel for three
		// seconds.
		Assert.True(Pump(() => panel.Text == "Error: first", 10000));
		Assert.True(Pump(() => panel.Text == "Info: second", 4000));
		// Once both messages are shown, the panel goes back to the idle message, which is empty
		// here.
		Assert.True(Pump(() => panel.Text == "", 4000));
	}

	[Fact]
	public void ResizingKeepsTheBottomButtonsSharingTheWidth()
	{
		dlg.Width = 900;
		Application.DoEvents();
		Panel panel = Get<Panel>("panelButtons");
		// Three buttons share the panel's width minus two 4-pixel gaps; for a width of 880, each
		// is (880 - 8) / 3 = 290 wide and the third starts at 2 * (290 + 4) = 588.
		int width = (panel.Width - 8) / 3;
		Assert.Equal(width, Get<Button>("btnUpdate").Width);
		Assert.Equal(width, Get<Button>("btnContinuousUpdate").Width);
		Assert.Equal(width, Get<Button>("btnAddDeviceManually").Width);
		Assert.Equal(2 * (width + 4), Get<Button>("btnAddDeviceManually").Left);
	}

	[Fact]
	public void ListUpdatesLeaveUnchangedRowsAlone()
	{
		Get<Button>("btnAddDeviceManually").PerformClick();
		System.Drawing.Font italic = List.Items[RowOf("")].SubItems[0].Font;
		Call("UpdateDeviceList");
		// The same Font object shows the unchanged row was kept, not rebuilt.
		Assert.Same(italic, List.Items[RowOf("")].SubItems[0].Font);
	}
}
