/*
 * Sends messages at two levels, Info and Error, to listeners. RaiseError and RaiseInfo both pass
 * through Raise, which wraps the level and text in an ErrorEventArgs.
 */
using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	public enum ErrorLevel { Info, Error }

	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(ErrorLevel level, string message)
		{
			Level = level;
			Message = message;
		}

		public ErrorLevel Level { get; private set; }
		public string Message { get; private set; }
	}

	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	/// <summary>
	/// Hands errors and information messages to whoever listens on OnError.
	/// </summary>
	public class ErrorCreator
	{
		public event ErrorEventHandler OnError;

		public void RaiseError(string message)
		{
			Raise(ErrorLevel.Error, message);
		}

		public void RaiseInfo(string message)
		{
			Raise(ErrorLevel.Info, message);
		}

		private void Raise(ErrorLevel level, string message)
		{
			// The handlers run at once on the caller's thread, and the message is dropped when
			// nothing is attached.
			if (OnError != null)
				OnError(this, new ErrorEventArgs(level, message));
		}
	}
}
