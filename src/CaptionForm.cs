using System;
using System.Windows.Forms;

namespace MSU
{
	/// <summary>
	/// Asks for the text that GameForm shows over the board. After OK, Caption holds what was
	/// entered; after Cancel it stays null.
	/// </summary>
	public partial class CaptionForm : DialogForm
	{
		public CaptionInfo Caption { get; private set; }

		public CaptionForm()
		{
			InitializeComponent();
			IntervalNumericUpDown.Value = Math.Max(IntervalNumericUpDown.Minimum, Properties.Settings.Default.CaptionIntervalSec);
		}

		private void ColorButton_Click(object sender, EventArgs e)
		{
			using(var dialog = new ColorDialog { Color = ColorButton.BackColor })
			{
				if(dialog.ShowDialog(this) == DialogResult.OK) ColorButton.BackColor = dialog.Color;
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			Caption = new CaptionInfo
			{
				Image = null,
				Text = CaptionTextBox.Text,
				Size = (int)SizeNumericUpDown.Value,
				TextColor = ColorButton.BackColor,
				Interval = (int)IntervalNumericUpDown.Value,
			};
		}
	}
}
