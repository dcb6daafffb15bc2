using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Finds devices on the LAN and keeps the list of them.
	/// The protocol is UDP text: a command line, then "key=value" lines. DISCOVER asks every
	/// device for a DEVICE reply with its state; SET and IDENT name the target's MAC, so they reach
	/// it whatever its IP, and it answers them with a DEVICE reply too. Everything is sent to the
	/// DiscoveryAddress and DiscoveryPort settings of the program's config file.
	/// </summary>
	public class DeviceMonitor : ErrorCreator
	{
		public event EventHandler DeviceListChanged;

		private static readonly string[] ReplyKeys = { "mac", "name", "model", "serial", "ip", "hostname", "mask", "gateway", "dhcp", "ident" };

		private UdpClient udp;
		private IPEndPoint target;
		private Timer broadcastTimer;

		// The receive thread fills these and Update takes them in, both under lock (pending), so
		// that events are raised only on the thread that calls the monitor.
		private Dictionary<string, Dictionary<string, string>> pending = new Dictionary<string, Dictionary<string, string>>();
		private Dictionary<string, DateTime> lastHeard = new Dictionary<string, DateTime>();
		private List<string> pendingErrors = new List<string>();

		private Dictionary<string, ReceivedSettings> received = new Dictionary<string, ReceivedSettings>();
		private List<ManualSettings> manual = new List<ManualSettings>();
		private DeviceSettings[] devices = new DeviceSettings[0];

		public DeviceSettings[] Devices
		{
			get { return devices; }
		}

		/// <summary>
		/// Opens the socket, receives replies in the background and sends a discovery request
		/// every broadcastPeriod ms. Returns false when it cannot start.
		/// </summary>
		public bool StartMonitor(int broadcastPeriod)
		{
			try
			{
				target = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["DiscoveryAddress"]),
					int.Parse(ConfigurationManager.AppSettings["DiscoveryPort"]));
				udp = new UdpClient(0);
				udp.EnableBroadcast = true;
			}
			catch (Exception e)
			{
				RaiseError("Discovery settings: " + e.Message);
				udp = null;
				return false;
			}
			Thread receiver = new Thread(new ThreadStart(ReceiveLoop));
			receiver.IsBackground = true;
			receiver.Start();
			broadcastTimer = new Timer(new TimerCallback(Broadcast), null, 0, broadcastPeriod);
			return true;
		}

		public void StopMonitor()
		{
			UdpClient socket = udp;
			udp = null;
			if (broadcastTimer != null)
				broadcastTimer.Dispose();
			if (socket != null)
				socket.Close();
		}

		/// <summary>
		/// Sends a discovery request, takes in the replies that have arrived, drops discovered
		/// devices silent for longer than maxSilence ms (manual ones stay) and raises
		/// DeviceListChanged when the list changed.
		/// </summary>
		public void Update(int maxSilence)
		{
			if (udp != null)
				Send("DISCOVER");

			bool changed = false;
			List<string> errors;
			lock (pending)
			{
				foreach (KeyValuePair<string, Dictionary<string, string>> reply in pending)
				{
					ReceivedSettings device;
					if (!received.TryGetValue(reply.Key, out device))
					{
						device = new ReceivedSettings(this, reply.Key);
						received[reply.Key] = device;
					}
					changed |= device.Apply(reply.Value);
				}
				pending.Clear();

				foreach (string mac in new List<string>(received.Keys))
				{
					if ((DateTime.UtcNow - lastHeard[mac]).TotalMilliseconds > maxSilence)
					{
						received.Remove(mac);
						changed = true;
					}
				}
				errors = pendingErrors;
				pendingErrors = new List<string>();
			}

			foreach (string error in errors)
				RaiseError(error);
			if (changed)
				ListChanged();
		}

		public void AddManual()
		{
			manual.Add(new ManualSettings(this));
			ListChanged();
		}

		public void RemoveManual(ManualSettings settings)
		{
			if (manual.Remove(settings))
				ListChanged();
		}

		/// <summary>
		/// Sends a message to the discovery address and reports a failure on OnError.
		/// </summary>
		internal void Send(string message)
		{
			string error = Transmit(message);
			if (error != null)
				RaiseError(error);
		}

		private string Transmit(string message)
		{
			try
			{
				byte[] data = Encoding.UTF8.GetBytes(message);
				udp.Send(data, data.Length, target);
				return null;
			}
			catch (Exception e)
			{
				return "Could not send to " + target + ": " + e.Message;
			}
		}

		private void Broadcast(object state)
		{
			if (udp == null)
				return;
			string error = Transmit("DISCOVER");
			if (error != null)
				lock (pending)
					pendingErrors.Add(error);
		}

		private void ReceiveLoop()
		{
			UdpClient socket = udp;
			while (udp == socket)
			{
				IPEndPoint from = null;
				try
				{
					Dictionary<string, string> reply = Parse(Encoding.UTF8.GetString(socket.Receive(ref from)));
					bool valid = reply["command"] == "DEVICE";
					foreach (string key in ReplyKeys)
						valid = valid && reply.ContainsKey(key);
					IPAddress ip;
					valid = valid && IPAddress.TryParse(reply["ip"], out ip);
					lock (pending)
					{
						if (!valid)
							pendingErrors.Add("Malformed reply from " + from);
						else
						{
							pending[reply["mac"]] = reply;
							lastHeard[reply["mac"]] = DateTime.UtcNow;
						}
					}
				}
				catch (Exception e)
				{
					if (udp == socket)
						lock (pending)
							pendingErrors.Add("Receive failed: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Splits a message into its "command" and its key=value lines.
		/// </summary>
		internal static Dictionary<string, string> Parse(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string[] lines = text.Split('\n');
			fields["command"] = lines[0].Trim();
			for (int i = 1; i < lines.Length; i++)
			{
				int equals = lines[i].IndexOf('=');
				if (equals > 0)
					fields[lines[i].Substring(0, equals).Trim()] = lines[i].Substring(equals + 1).Trim();
			}
			return fields;
		}

		private void ListChanged()
		{
			List<DeviceSettings> list = new List<DeviceSettings>(manual.ToArray());
			list.AddRange(received.Values);
			devices = list.ToArray();
			if (DeviceListChanged != null)
				DeviceListChanged(this, EventArgs.Empty);
		}
	}
}
