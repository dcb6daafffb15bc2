/*
 * Tests the device monitor against a stub instrument server that reads instruments.txt and answers
 * on MainDlgTests.Port, plus the VISA shell command lookup by model. xUnit builds a fresh instance
 * for each test, so each test gets its own running stub, started monitor and error list, and
 * Dispose stops them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Agilent.Synthetic.DeviceDiscovery;
using Agilent.Synthetic.DeviceDiscovery.VISAShell;
using Xunit;

/// <summary>
/// The rules the jobs rest on: the monitor's list, its replies and messages, and the shell
/// commands' choice by model.
/// </summary>
public class RulesTests : IDisposable
{
	private readonly InstrumentStub stub;
	private readonly DeviceMonitor monitor = new DeviceMonitor();
	private readonly List<string> errors = new List<string>();

	public RulesTests()
	{
		stub = new InstrumentStub(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instruments.txt"), MainDlgTests.Port);
		new Thread(stub.Run) { IsBackground = true }.Start();
		// Errors are gathered so tests can check their text or that none arrived.
		monitor.OnError += delegate(object sender, Agilent.Synthetic.DeviceDiscovery.ErrorEventArgs e) { errors.Add(e.Message); };
		Assert.True(monitor.StartMonitor(100));
	}

	public void Dispose()
	{
		monitor.StopMonitor();
		stub.Stop();
	}

	private bool UpdateUntil(Func<bool> done)
	{
		// Each pump step runs Update(2000) and then checks the condition, and callers assert on
		// the result.
		return MainDlgTests.Pump(() => { monitor.Update(2000); return done(); });
	}

	private DeviceSettings Device(string mac)
	{
		return Array.Find(monitor.Devices, device => device.MAC == mac);
	}

	[Fact]
	public void SilentDevicesDropAndManualOnesStay()
	{
		monitor.AddManual();
		// Four is the three stub instruments plus the manual entry.
		Assert.True(UpdateUntil(() => monitor.Devices.Length == 4));
		stub.Stop();
		// With the stub stopped, the wait and one Update drop the silent instruments and keep only
		// the manual entry.
		Thread.Sleep(600);
		monitor.Update(500);
		Assert.IsType<ManualSettings>(Assert.Single(monitor.Devices));
	}

	[Fact]
	public void MalformedReplyIsReported()
	{
		stub.Stop();
		// The test binds the port itself, learns the monitor's address from its query, and answers
		// with a truncated reply.
		using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, MainDlgTests.Port)))
		{
			IPEndPoint from = null;
			device.Receive(ref from);
			byte[] reply = Encoding.UTF8.GetBytes("DEVICE\nmac=00-30-D3-00-00-09\nname=half a reply");
			device.Send(reply, reply.Length, from);
			Assert.True(MainDlgTests.Pump(() => { monitor.Update(2000); return errors.Count > 0; }));
		}
		Assert.StartsWith("Malformed reply from 127.0.0.1", errors[0]);
		Assert.Null(Device("00-30-D3-00-00-09"));
	}

	[Fact]
	public void SettingsReachOnlyTheirMacAndRepliesKeepAnEditUntilSent()
	{
		Assert.True(UpdateUntil(() => monitor.Devices.Length == 3));
		DeviceSettings device = Device("00-30-D3-20-00-02");
		device.Hostname = "edited";
		device.IdentifyOn = true;
		// IdentifyOn reaches the instrument without SendSettings, while the hostname edit survives
		// later replies.
		Assert.True(UpdateUntil(() => stub.Instruments[1]["ident"] == "1"));
		Thread.Sleep(300);
		monitor.Update(2000);
		Assert.Equal("edited", device.Hostname);

		device.SendSettings();
		Assert.True(UpdateUntil(() => stub.Instruments[1]["hostname"] == "edited"));
		// The other instruments keep their hostnames, so the send reached only the matching MAC.
		Assert.Equal("ps300-lab1", stub.Instruments[2]["hostname"]);
		Assert.Equal("sg100-lab1", stub.Instruments[0]["hostname"]);
		Assert.Empty(errors);
	}

	[Fact]
	public void ShellCommandsAreChosenByModel()
	{
		VISAShellCommands.UpdateVISAShell();
		// Both "sa-200" and "SA-200" match, so the model lookup ignores case.
		Assert.Equal(new[] { "Trace", "Trace SA" }, Array.ConvertAll(VISAShellCommands.ShellCommands("sa-200"), command => command.Action));
		Assert.Equal(new[] { "Trace" }, Array.ConvertAll(VISAShellCommands.ShellCommands("SG-100"), command => command.Action));
		Assert.Equal("Trace SA", VISAShellCommands.DefaultCommand("SA-200").Action);
		Assert.Equal("Trace", VISAShellCommands.DefaultCommand("PS-300").Action);
	}
}
