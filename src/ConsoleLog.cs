using System;
using System.Text;

namespace MSU
{
	/// <summary>
	/// Collects log text from any thread and hands it to the open LogForm when flushed on the UI
	/// thread; text written on the UI thread flushes at once. Text below MinLevel is dropped.
	/// </summary>
	public static class ConsoleLog
	{
		private static readonly StringBuilder Buffer = new StringBuilder();

		public static int MinLevel { get; set; } = 0;

		/// <summary>
		/// The open log window; null while none is open, and the buffer then keeps the text.
		/// </summary>
		public static LogForm TargetForm { get; set; }

		public static void Write(string message, int level = 0)
		{
			if (level < MinLevel) return;
			lock (Buffer) Buffer.Append(message);
			if (TargetForm?.InvokeRequired == false) FlushBuffer();
		}

		public static void WriteLine(string message, int level = 0)
		{
			Write(message + Environment.NewLine, level);
		}

		public static void WriteSplitter()
		{
			WriteLine(new string('-', 40));
			FlushBuffer();
		}

		public static void FlushBuffer()
		{
			var form = TargetForm;
			if (form == null) return;
			string text;
			lock (Buffer)
			{
				text = Buffer.ToString();
				Buffer.Clear();
			}
			form.AddLog(text);
		}

		public static void ClearBufferIfLogClosed()
		{
			if (TargetForm != null) return;
			lock (Buffer) Buffer.Clear();
		}
	}
}
