using System.Drawing;

namespace MSU
{
	/// <summary>
	/// What GameForm shows over the board for Interval seconds: lines of Text, or an Image of the
	/// client area's size.
	/// </summary>
	public class CaptionInfo
	{
		public Image Image { get; set; }
		public string Text { get; set; }
		/// <summary>
		/// Seconds the caption stays.
		/// </summary>
		public int Interval { get; set; }
		/// <summary>
		/// Font size of the text; a line is one and a half times as high.
		/// </summary>
		public int Size { get; set; }
		public Color TextColor { get; set; }
	}
}
