using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Agilent.Synthetic.DeviceDiscovery.VISAShell
{
	/// <summary>
	/// A shell command from VISAShell.xml. Its program and arguments may hold {ip}, {model} and
	/// {visa} (TCPIP0::ip::inst0::instr), filled in for the chosen device.
	/// </summary>
	public class VISAShellCommand
	{
		private readonly string program;
		private readonly string arguments;

		internal VISAShellCommand(XmlElement element)
		{
			Action = element.GetAttribute("action");
			Model = element.GetAttribute("model");
			IsDefault = element.GetAttribute("default") == "true";
			program = element.GetAttribute("program");
			arguments = element.GetAttribute("arguments");
		}

		/// <summary>
		/// The menu text.
		/// </summary>
		public string Action { get; private set; }

		/// <summary>
		/// The model the command is for, or "*" for every model.
		/// </summary>
		public string Model { get; private set; }

		public bool IsDefault { get; private set; }

		/// <summary>
		/// Returns a handler that starts the command's program for the device at ip; a program
		/// that cannot be started is reported in a message box.
		/// </summary>
		public EventHandler ExecuteDelegate(string ip, string model)
		{
			return delegate(object sender, EventArgs e)
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(Fill(program, ip, model), Fill(arguments, ip, model));
				startInfo.UseShellExecute = true;
				try
				{
					Process.Start(startInfo);
				}
				catch (Exception error)
				{
					MessageBox.Show("Could not start " + startInfo.FileName + ": " + error.Message, Action.Replace("&", ""),
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			};
		}

		private static string Fill(string text, string ip, string model)
		{
			return text.Replace("{ip}", ip).Replace("{model}", model).Replace("{visa}", "TCPIP0::" + ip + "::inst0::instr");
		}
	}

	/// <summary>
	/// The shell commands of VISAShell.xml, which ships beside the program.
	/// </summary>
	public static class VISAShellCommands
	{
		private static List<VISAShellCommand> commands = new List<VISAShellCommand>();

		public static void UpdateVISAShell()
		{
			XmlDocument document = new XmlDocument();
			document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VISAShell.xml"));
			List<VISAShellCommand> loaded = new List<VISAShellCommand>();
			foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Command"))
				loaded.Add(new VISAShellCommand(element));
			commands = loaded;
		}

		/// <summary>
		/// The commands for a model, in the file's order.
		/// </summary>
		public static VISAShellCommand[] ShellCommands(string model)
		{
			return commands.FindAll(delegate(VISAShellCommand command)
			{
				return command.Model == "*" || string.Equals(command.Model, model, StringComparison.OrdinalIgnoreCase);
			}).ToArray();
		}

		/// <summary>
		/// The model's default command: one marked for that model before one marked for every
		/// model. Throws when there is none.
		/// </summary>
		public static VISAShellCommand DefaultCommand(string model)
		{
			VISAShellCommand found = null;
			foreach (VISAShellCommand command in ShellCommands(model))
			{
				if (command.IsDefault && (found == null || (found.Model == "*" && command.Model != "*")))
					found = command;
			}
			if (found == null)
				throw new InvalidOperationException("No default shell command for " + model);
			return found;
		}
	}
}
