using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// Shows queued messages in a status bar panel one after another, each for three seconds
	/// with its level, then the IdleMessage again.
	/// </summary>
	public class StatusBarErrorQueue : Component
	{
		private Queue<string> messages = new Queue<string>();
		private Timer displayTimer = new Timer();

		public StatusBarErrorQueue()
		{
			displayTimer.Interval = 3000;
			displayTimer.Tick += new EventHandler(ShowNext);
		}

		public string IdleMessage { get; set; }

		public StatusBarPanel StatusBarPanel { get; set; }

		public void AddError(object sender, string level, string message)
		{
			messages.Enqueue(level + ": " + message);
			if (!displayTimer.Enabled)
				ShowNext(this, EventArgs.Empty);
		}

		private void ShowNext(object sender, EventArgs e)
		{
			if (messages.Count == 0)
			{
				displayTimer.Stop();
				StatusBarPanel.Text = IdleMessage;
			}
			else
			{
				StatusBarPanel.Text = messages.Dequeue();
				displayTimer.Start();
			}
		}
	}
}
