namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// The device finder's version, as the project file sets it.
	/// </summary>
	public class VersionInfo
	{
		public static string Version
		{
			get { return typeof(VersionInfo).Assembly.GetName().Version.ToString(); }
		}
	}
}
