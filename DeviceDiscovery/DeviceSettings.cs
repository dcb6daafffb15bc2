using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A listed device. The LAN Settings grid shows its public properties: what the device is,
	/// and under "Settings to Send" what SendSettings sends to the device with this MAC. A value
	/// that is not valid is refused by its setter.
	/// </summary>
	public abstract class DeviceSettings
	{
		private const string SendCategory = "Settings to Send";

		protected readonly DeviceMonitor monitor;
		protected string mac = "";
		protected string name = "*";
		protected string model = "";
		protected string serialNumber = "";
		protected bool identifyOn;
		private string ipAddress = "0.0.0.0";
		private string subnetMask = "255.255.255.0";
		private string gateway = "0.0.0.0";
		private string hostname = "";
		private bool dhcp;
		private DateTime tempIdentifyEnd = DateTime.MinValue;

		/// <summary>
		/// Set when a setting is edited, until it is sent: meanwhile a reply leaves the settings
		/// alone.
		/// </summary>
		private bool edited;

		internal DeviceSettings(DeviceMonitor monitor)
		{
			this.monitor = monitor;
		}

		[Category("Device")]
		public string Name
		{
			get { return name; }
		}

		[Category("Device")]
		public string Model
		{
			get { return model; }
		}

		[Category("Device")]
		public string SerialNumber
		{
			get { return serialNumber; }
		}

		[Category("Device"), ReadOnly(true), Description("Written as 00-11-22-33-44-55.")]
		public virtual string MAC
		{
			get { return mac; }
			set
			{
				if (!Regex.IsMatch(value, "^([0-9A-Fa-f]{2}[-:]){5}[0-9A-Fa-f]{2}$"))
					throw new ArgumentException("'" + value + "' is not a valid MAC address");
				mac = value.Replace(':', '-').ToUpper();
			}
		}

		[Category(SendCategory)]
		public string IPAddress
		{
			get { return ipAddress; }
			set { ipAddress = CheckIP(value); edited = true; }
		}

		[Category(SendCategory)]
		public string SubnetMask
		{
			get { return subnetMask; }
			set { subnetMask = CheckIP(value); edited = true; }
		}

		[Category(SendCategory)]
		public string Gateway
		{
			get { return gateway; }
			set { gateway = CheckIP(value); edited = true; }
		}

		[Category(SendCategory)]
		public string Hostname
		{
			get { return hostname; }
			set { hostname = value.Trim(); edited = true; }
		}

		[Category(SendCategory), Description("When true the device takes its address from a DHCP server.")]
		public bool DHCP
		{
			get { return dhcp; }
			set { dhcp = value; edited = true; }
		}

		/// <summary>
		/// Setting it switches the device's identify LED on or off.
		/// </summary>
		[Browsable(false)]
		public bool IdentifyOn
		{
			get { return identifyOn; }
			set
			{
				identifyOn = value;
				monitor.Send("IDENT\nmac=" + mac + "\nled=" + (value ? "1" : "0"));
			}
		}

		[Browsable(false)]
		public bool TempIdentifyActive
		{
			get { return DateTime.UtcNow < tempIdentifyEnd; }
		}

		/// <summary>
		/// Blinks the identify LED for the given time.
		/// </summary>
		public void TempIdentify(int milliseconds)
		{
			tempIdentifyEnd = DateTime.UtcNow.AddMilliseconds(milliseconds);
			monitor.Send("IDENT\nmac=" + mac + "\nblink=" + milliseconds);
		}

		public void SendSettings()
		{
			if (mac.Length == 0)
			{
				monitor.RaiseError("Enter the device's MAC address before sending its settings");
				return;
			}
			monitor.Send("SET\nmac=" + mac + "\nip=" + ipAddress + "\nmask=" + subnetMask + "\ngateway=" + gateway +
				"\nhostname=" + hostname + "\ndhcp=" + (dhcp ? "1" : "0"));
			edited = false;
		}

		/// <summary>
		/// Takes the settings a device reported, unless they are being edited.
		/// </summary>
		protected void ReportedSettings(Dictionary<string, string> reply)
		{
			if (edited)
				return;
			ipAddress = reply["ip"];
			subnetMask = reply["mask"];
			gateway = reply["gateway"];
			hostname = reply["hostname"];
			dhcp = reply["dhcp"] == "1";
		}

		private static string CheckIP(string value)
		{
			System.Net.IPAddress address;
			if (value.Split('.').Length != 4 || !System.Net.IPAddress.TryParse(value, out address))
				throw new ArgumentException("'" + value + "' is not a valid IP address");
			return address.ToString();
		}
	}

	/// <summary>
	/// A device that answered discovery, with the address and hostname it reported.
	/// </summary>
	public class ReceivedSettings : DeviceSettings
	{
		private System.Net.IPAddress currentIP;
		private string currentHostname;
		private string lastReply;

		internal ReceivedSettings(DeviceMonitor monitor, string mac) : base(monitor)
		{
			this.mac = mac;
		}

		[Category("Current Settings")]
		public System.Net.IPAddress CurrentIP
		{
			get { return currentIP; }
		}

		[Category("Current Settings")]
		public string CurrentHostname
		{
			get { return currentHostname; }
		}

		/// <summary>
		/// Takes in a reply; returns true when it differs from the last one.
		/// </summary>
		internal bool Apply(Dictionary<string, string> reply)
		{
			string text = string.Join("\n", reply.Values);
			if (text == lastReply)
				return false;
			lastReply = text;
			name = reply["name"].Length == 0 ? "*" : reply["name"];
			model = reply["model"];
			serialNumber = reply["serial"];
			currentIP = System.Net.IPAddress.Parse(reply["ip"]);
			currentHostname = reply["hostname"];
			identifyOn = reply["ident"] == "1";
			ReportedSettings(reply);
			return true;
		}
	}

	/// <summary>
	/// A device added by hand: its MAC and settings are typed in the grid, and SendSettings
	/// reaches the device with that MAC even when its IP is unreachable.
	/// </summary>
	public class ManualSettings : DeviceSettings
	{
		internal ManualSettings(DeviceMonitor monitor) : base(monitor)
		{
		}

		[ReadOnly(false)]
		public override string MAC
		{
			get { return base.MAC; }
			set { base.MAC = value; }
		}
	}
}
