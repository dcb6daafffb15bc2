using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Agilent.SyntheticGUI.CustomControls
{
	/// <summary>
	/// A menu item that measures and draws its own text, with its &amp; shortcut underlined,
	/// when OwnerDraw is set. Items in a drop-down keep a margin for an image.
	/// </summary>
	public class CustomMenuItem : MenuItem
	{
		private const int ImageMargin = 22;

		public CustomMenuItem()
		{
			ImageIndex = -1;
		}

		public int ImageIndex { get; set; }

		private bool InMenuBar
		{
			get { return Parent is MainMenu; }
		}

		private static StringFormat TextFormat()
		{
			StringFormat format = new StringFormat();
			format.HotkeyPrefix = HotkeyPrefix.Show;
			format.LineAlignment = StringAlignment.Center;
			return format;
		}

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			SizeF size = e.Graphics.MeasureString(Text, SystemInformation.MenuFont, PointF.Empty, TextFormat());
			e.ItemWidth = (int) size.Width + (InMenuBar ? 4 : ImageMargin + 8);
			e.ItemHeight = (int) size.Height + 6;
			base.OnMeasureItem(e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			bool selected = (e.State & (DrawItemState.Selected | DrawItemState.HotLight)) != 0;
			e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Menu, e.Bounds);
			Rectangle textBounds = e.Bounds;
			textBounds.X += InMenuBar ? 2 : ImageMargin;
			e.Graphics.DrawString(Text, SystemInformation.MenuFont,
				selected ? SystemBrushes.HighlightText : (Enabled ? SystemBrushes.MenuText : SystemBrushes.GrayText),
				textBounds, TextFormat());
			base.OnDrawItem(e);
		}
	}
}
