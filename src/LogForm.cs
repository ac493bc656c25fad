/*
 * Shows appended log text in a tool window whose Clear and Mark buttons appear on resize or mouse
 * movement and hide again when the timer ticks. Mark reads "(x, y)" pairs from the selection or
 * caret line and passes them to the parent GameForm's MarkCells. Closing the form sets
 * ConsoleLog.TargetForm to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MSU
{
	public partial class LogForm : DialogForm
	{
		private readonly GameForm ParentForm;

		private int ClearButtonMarginR;

		public LogForm(GameForm parent)
		{
			InitializeComponent();
			ParentForm = parent;
		}

		private void LogForm_Load(object sender, EventArgs e)
		{
			LogTextBox.Clear();
			// A Resize before Load still sees a margin of 0 and leaves the buttons where they are.
			ClearButtonMarginR = Width - ClearButton.Right;
			ClearButton.Visible = false;
		}

		private void LogForm_Resize(object sender, EventArgs e)
		{
			// Keeps both buttons aligned at the same right margin.
			if(ClearButtonMarginR != 0) ClearButton.Left = MarkButton.Left = Width - ClearButtonMarginR - ClearButton.Width;
			ShowClearButton();
		}

		private void LogTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete) ClearLog();
		}

		private void LogTextBox_MouseMove(object sender, MouseEventArgs e)
		{
			ShowClearButton();
		}

		private void ClearButtonTimer_Tick(object sender, EventArgs e)
		{
			ClearButtonTimer.Stop();
			ClearButton.Hide();
			MarkButton.Hide();
		}

		private void ClearButton_Click(object sender, EventArgs e)
		{
			ClearLog();
		}

		private void MarkButton_Click(object sender, EventArgs e)
		{
			var logText = LogTextBox.Text;
			bool isCR(int idx) => logText[idx] == '\n' || logText[idx] == '\r';
			int selectionStart = LogTextBox.SelectionStart;
			int selectionLength = LogTextBox.SelectionLength;
			// With no selection, the range grows to the caret's whole line, bounded by \r or \n.
			// For "a\nb(1,2)" with the caret at 5, the range is 2 to 8.
			if(selectionLength == 0) {
				for(; 0 < selectionStart; selectionStart--)
				{
					if(isCR(selectionStart - 1)) break;
				}
				int selectionRight;
				for(selectionRight = selectionStart; selectionRight < logText.Length; selectionRight++)
				{
					if(isCR(selectionRight)) break;
				}
				selectionLength = selectionRight - selectionStart;
			}
			var selectedText = logText.Substring(selectionStart, selectionLength);
			if(!selectedText.Any()) return;

			// Selects the parsed range so the user sees which text was read.
			LogTextBox.Select(selectionStart, selectionLength);
			var points = new HashSet<Point>();
			string buffer = null;
			foreach(var ch in selectedText)
			{
				if(ch == '(') {
					buffer = string.Empty;
				} else if(ch == ')') {
					if(!string.IsNullOrEmpty(buffer)) {
						// Negative or non-numeric parts are dropped, and only exactly two
						// remaining numbers make a point. A second '(' restarts the buffer, and
						// the HashSet removes repeated points.
						var pos = buffer.Split(',').Select(pt => pt.Trim()).Select(pt => int.TryParse(pt, out var v) ? v : int.MinValue).Where(p => 0 <= p).ToList();
						if(pos.Count == 2) points.Add(new Point(pos[0], pos[1]));
					}
					buffer = null;
				} else if(buffer != null) buffer += ch;
			}
			ParentForm.MarkCells(points);
		}

		private void LogForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			ConsoleLog.TargetForm = null;
		}

		public void ShowClearButton()
		{
			ClearButton.Show();
			MarkButton.Show();
			ClearButtonTimer.Start();
		}

		public void AddLog(string message)
		{
			LogTextBox.AppendText(message);
		}

		private void ClearLog()
		{
			LogTextBox.Clear();
		}
	}
}
