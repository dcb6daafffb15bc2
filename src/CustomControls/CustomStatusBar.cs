using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// The window's status bar; a StatusBar docks at the bottom of its parent.
	/// </summary>
	public class CustomStatusBar : StatusBar
	{
	}
}
