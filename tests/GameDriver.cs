using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	/// <summary>
	/// Drives a real GameForm as a user does: input goes through the form's own On* event raisers,
	/// menu items are clicked on the opened context menu, and the board is read back from the
	/// saved GameData. A LogForm is attached the way GameForm.OpenLogForm attaches it, so that the
	/// end of each hint search ("BruteForceGroup" in the log) tells when the game takes input again.
	/// </summary>
	internal sealed class GameDriver : IDisposable
	{
		public const int COL = 33;
		public readonly GameForm Form;

		/// <summary>
		/// Sets every user setting as a first start would find it, but silent.
		/// </summary>
		public static void Defaults(int width = 8, int level = 0, int strictness = 0)
		{
			var s = Settings.Default;
			s.PanelWidth = width;
			s.Level = level;
			s.Strictness = strictness;
			s.Silent = true;
			s.GameData = s.LayerData = string.Empty;
			s.CaptionIntervalSec = 5;
			s.Save();
		}

		public GameDriver(bool developer = false)
		{
			Form = new GameForm();
			var log = new LogForm(Form);
			log.Show();
			ConsoleLog.TargetForm = log;
			AndSearch(Form.Show);
			if (developer) Type("apteryxaustralis");
		}

		public string LogText => ConsoleLog.TargetForm?.Controls["LogTextBox"].Text ?? string.Empty;
		public int SearchCount => Regex.Matches(LogText, "BruteForceGroup ").Count;
		/// <summary>
		/// The visible rows of a board this wide, as GameForm.GetPanelHeight gives them.
		/// </summary>
		public static int HeightOf(int width) => width + width / 2 + 2;

		/// <summary>
		/// The board as last saved.
		/// </summary>
		public Panel Board()
		{
			var panel = new Panel(Settings.Default.PanelWidth, HeightOf(Settings.Default.PanelWidth), new Level { IntValue = Settings.Default.Level });
			Assert.True(panel.Deserialize(Settings.Default.GameData));
			return panel;
		}

		/// <summary>
		/// Closed cells of the visible rows that a click can open.
		/// </summary>
		public static Point[] Openable(Panel board, bool mine)
		{
			return board.EnumPos(1).Where(p => p.Y <= board.Height && !board[p].Opened && board[p].Mine == mine && board.ExistNeighborOpens(p)).ToArray();
		}

		public static void Pump(int ms)
		{
			var end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public static void Until(Func<bool> done, int timeoutMs = 30000)
		{
			var end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Runs an action that ends in a new hint search and waits for it and for the saved board,
		/// which a new game writes only once its grid has swept in.
		/// </summary>
		public void AndSearch(Action action)
		{
			var count = SearchCount;
			action();
			Until(() => SearchCount > count && Settings.Default.GameData != string.Empty);
		}

		/// <summary>
		/// Issues a key through the game's own dialog, copies it and returns the text it shows.
		/// </summary>
		public string Issue()
		{
			string key = null;
			OnShown<SyncKeyDialog>(dialog =>
			{
				key = dialog.Controls["SyncKeyTextBox"].Text;
				ClickButton(dialog, "Copy");
				ClickButton(dialog, "Close");
			});
			Menu("Sync Key", "Issue");
			return key;
		}

		public void Receive(string key)
		{
			OnShown<SyncKeyDialog>(dialog =>
			{
				dialog.Controls["SyncKeyTextBox"].Text = key;
				ClickButton(dialog, "Receive");
			});
			AndSearch(() => Menu("Sync Key", "Receive"));
		}

		/// <summary>
		/// Starts a known board through a sync key made for it.
		/// </summary>
		public void Receive(int seed, int widthIndex = 0, int level = 0, int strictness = 0)
		{
			var key = new SyncKey { RandomSeed = seed, PanelWidthIndex = widthIndex, PanelLevel = new Level { IntValue = level }, PanelStrictness = new Strictness { IntValue = strictness } };
			key.Encode();
			Receive(key.KeyValue.ToString());
		}

		/// <summary>
		/// Raises an event of a control through its own On* method, as its input does.
		/// </summary>
		public static void Raise(Control control, string name, EventArgs args)
		{
			var method = control.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null);
			method.Invoke(control, new object[] { args });
		}

		private void Raise(string name, EventArgs args) => Raise(Form, name, args);

		public void MouseDown(Point cell) => Raise("OnMouseDown", Mouse(cell));
		public void MouseMove(Point cell) => Raise("OnMouseMove", Mouse(cell));
		public void MouseUp(Point cell) => Raise("OnMouseUp", Mouse(cell));
		public void Click(Point cell) { MouseDown(cell); MouseUp(cell); }
		public void KeyDown(Keys key) => Raise("OnKeyDown", new KeyEventArgs(key));
		public void KeyUp(Keys key) => Raise("OnKeyUp", new KeyEventArgs(key));
		public void Press(Keys key) { KeyDown(key); KeyUp(key); }
		public void Type(string letters) { foreach (var c in letters) Press((Keys)char.ToUpper(c)); }
		public void Raise(string name) => Raise(name, EventArgs.Empty);
		public void Drop(params string[] files)
		{
			var data = new DataObject(DataFormats.FileDrop, files);
			Raise("OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
		}

		private static MouseEventArgs Mouse(Point cell)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, cell.X * COL + COL / 2, (cell.Y - 1) * COL + COL / 2, 0);
		}

		/// <summary>
		/// Opens the context menu as a right click does and returns the item at the path of texts
		/// (each the start of an item's text), after the menu's Opening has run.
		/// </summary>
		public ToolStripMenuItem Item(params string[] path)
		{
			var menu = Form.ContextMenuStrip;
			menu.Show(Form, Point.Empty);
			menu.Close();
			var items = menu.Items;
			ToolStripMenuItem item = null;
			foreach (var text in path)
			{
				item = items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(text));
				items = item.DropDownItems;
			}
			return item;
		}

		public void Menu(params string[] path) => Item(path).PerformClick();

		/// <summary>
		/// Dialogs that the game shows and never disposes; Mono's finalizer of a form with an
		/// owner fails once the owner is gone, so Dispose disposes them.
		/// </summary>
		private static readonly System.Collections.Generic.List<Form> Shown = new System.Collections.Generic.List<Form>();

		/// <summary>
		/// Acts on the next shown form of type T (a modal dialog) from within its own loop.
		/// </summary>
		public static void OnShown<T>(Action<T> act, Func<T, bool> which = null) where T : Form
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f)));
				if (form == null) return;
				timer.Stop();
				timer.Dispose();
				Shown.Add(form);
				act(form);
			};
			timer.Start();
		}

		public static void ClickButton(Control form, string text)
		{
			Controls(form).OfType<Button>().First(b => b.Text == text).PerformClick();
		}

		public static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
		}

		/// <summary>
		/// What the form paints now, as its Paint event draws it.
		/// </summary>
		public Bitmap Shot()
		{
			var bitmap = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height);
			using (var graphics = Graphics.FromImage(bitmap))
			{
				Raise("OnPaint", new PaintEventArgs(graphics, Form.ClientRectangle));
			}
			return bitmap;
		}

		/// <summary>
		/// Inside of a cell, without its border.
		/// </summary>
		public static Rectangle CellRect(Point cell) => new Rectangle(cell.X * COL + 1, (cell.Y - 1) * COL + 1, COL - 1, COL - 1);

		public static bool Same(Bitmap a, Bitmap b)
		{
			return a.Size == b.Size && Enumerable.Range(0, a.Width).All(x => Enumerable.Range(0, a.Height).All(y => a.GetPixel(x, y) == b.GetPixel(x, y)));
		}

		/// <summary>
		/// The text of a message box, which Mono's MessageBoxForm keeps in a field of its own.
		/// </summary>
		public static string Message(Form box)
		{
			return string.Concat(box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
		}

		public static void OnMessage(Action<Form> act) => OnShown<Form>(act, f => f.GetType().Name == "MessageBoxForm");

		public static bool Any(Bitmap bitmap, Rectangle rect, Color color)
		{
			return Enumerable.Range(rect.Left, rect.Width).Any(x => Enumerable.Range(rect.Top, rect.Height).Any(y => bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()));
		}

		public void Dispose()
		{
			ConsoleLog.TargetForm?.Close();
			foreach (var form in Application.OpenForms.Cast<Form>().Concat(Shown).ToList())
			{
				form.Close();
				form.Dispose();
			}
			Shown.Clear();
			Form.Dispose();
			ConsoleLog.ClearBufferIfLogClosed();
			ConsoleLog.MinLevel = 0;
			// Finalizes what is left now, while its owners still stand, rather than at some later test.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
