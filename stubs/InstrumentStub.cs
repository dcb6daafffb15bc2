// Stand-in for LAN instruments, not a real one: it plays the instruments of instruments.txt
// over the device finder's UDP protocol on loopback. It answers every DISCOVER with one DEVICE
// reply per instrument, applies SET and IDENT messages to the instrument with their MAC, answers
// them with that instrument's reply, and prints every change. Its state lives in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class InstrumentStub
{
	public readonly List<Dictionary<string, string>> Instruments = new List<Dictionary<string, string>>();
	public readonly List<string> Changes = new List<string>();
	private readonly UdpClient udp;

	public InstrumentStub(string file, int port)
	{
		foreach (string block in File.ReadAllText(file).Replace("\r", "").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
			Instruments.Add(Parse(block));
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
	}

	// Usage: InstrumentStub.exe [instruments file] [port]; the port is DiscoveryPort of src/App.config.
	public static void Main(string[] args)
	{
		string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instruments.txt");
		InstrumentStub stub = new InstrumentStub(file, args.Length > 1 ? int.Parse(args[1]) : 50505);
		Console.WriteLine("Playing " + stub.Instruments.Count + " instruments on " + stub.udp.Client.LocalEndPoint);
		stub.Run();
	}

	public void Run()
	{
		while (true)
		{
			IPEndPoint from = null;
			string text;
			try
			{
				text = Encoding.UTF8.GetString(udp.Receive(ref from));
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (SocketException)
			{
				if (udp.Client == null)
					return;
				continue;
			}
			string command = text.Split('\n')[0].Trim();
			Dictionary<string, string> message = Parse(text);
			lock (Instruments)
			{
				foreach (Dictionary<string, string> instrument in Instruments)
				{
					if (command == "DISCOVER")
						Reply(instrument, from);
					else if (message.ContainsKey("mac") && string.Equals(message["mac"], instrument["mac"], StringComparison.OrdinalIgnoreCase))
					{
						Apply(instrument, command, message);
						Reply(instrument, from);
					}
				}
			}
		}
	}

	public void Stop()
	{
		udp.Close();
	}

	private void Apply(Dictionary<string, string> instrument, string command, Dictionary<string, string> message)
	{
		if (command == "SET")
		{
			foreach (string key in new string[] { "ip", "mask", "gateway", "hostname", "dhcp" })
				if (message.ContainsKey(key))
					instrument[key] = message[key];
			Print(instrument, "settings ip=" + instrument["ip"] + " mask=" + instrument["mask"] + " gateway=" +
				instrument["gateway"] + " hostname=" + instrument["hostname"] + " dhcp=" + instrument["dhcp"]);
		}
		else if (command == "IDENT" && message.ContainsKey("led"))
		{
			instrument["ident"] = message["led"];
			Print(instrument, "LED " + (message["led"] == "1" ? "on" : "off"));
		}
		else if (command == "IDENT" && message.ContainsKey("blink"))
		{
			int milliseconds = int.Parse(message["blink"]);
			Print(instrument, "LED blinking for " + milliseconds + " ms");
			Task.Delay(milliseconds).ContinueWith(delegate { Print(instrument, "LED blink ended"); });
		}
	}

	private void Reply(Dictionary<string, string> instrument, IPEndPoint to)
	{
		StringBuilder reply = new StringBuilder("DEVICE");
		foreach (KeyValuePair<string, string> field in instrument)
			reply.Append("\n" + field.Key + "=" + field.Value);
		byte[] data = Encoding.UTF8.GetBytes(reply.ToString());
		udp.Send(data, data.Length, to);
	}

	private void Print(Dictionary<string, string> instrument, string change)
	{
		string line = instrument["model"] + " " + instrument["mac"] + ": " + change;
		lock (Changes)
			Changes.Add(line);
		Console.WriteLine(line);
	}

	/// <summary>
	/// The key=value lines of an instrument or a message.
	/// </summary>
	private static Dictionary<string, string> Parse(string text)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string line in text.Split('\n'))
		{
			int equals = line.IndexOf('=');
			if (equals > 0)
				fields[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
		}
		return fields;
	}
}
