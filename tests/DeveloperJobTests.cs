/*
 * Drives a GameForm through GameDriver to check each developer-mode menu job, judging results by
 * Settings.Default.GameData, the log text, menu item state and screen shots of the client area.
 * Each test calls GameDriver.Defaults() first and keeps its driver in a using block. Tests that
 * need files create them under the temp folder and delete them at the end. Long-running jobs such
 * as AutoPlay and Revalidate are shown to disable the context menu until a key ends them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	/// <summary>
	/// The jobs of developer mode, on a real GameForm.
	/// </summary>
	public class DeveloperJobTests
	{
		[Fact]
		public void TypedDeveloperKeyShowsTheExtraItems()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				// These twelve items are unavailable on a plain driver. Typing the key sequence on
				// the form must make every one of them available and also turn Immortal on.
				var extra = new[] { "Replay", "AutoPlay", "Auto Open", "Revalidate", "Continue", "Generate 1000", "Show Caption", "Open Log", "Save Pattern", "Load Pattern", "Clue", "Immortal" };
				Assert.All(extra, text => Assert.False(game.Item(text).Available));
				game.Type("apteryxaustralis");
				Assert.All(extra, text => Assert.True(game.Item(text).Available));
				Assert.True(game.Item("Immortal").Checked);
			}
		}

		[Fact]
		public void ReplayDealsTheSameBoardAgain()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// GameData is read before any cell is opened. After one open and Replay it must
				// equal this value again, so Replay brings back the saved data as it was before
				// play.
				var data = Settings.Default.GameData;
				game.AndSearch(() => game.Click(GameDriver.Openable(game.Board(), false).First()));
				game.AndSearch(() => game.Menu("Replay"));
				Assert.Equal(data, Settings.Default.GameData);
			}
		}

		[Fact]
		public void AutoPlayOpensCluesUntilEscape()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// Each mode must change GameData while it runs and disable the context menu until
				// Escape. After Escape, GameData must stay the same through a 1.5 s pump, which
				// shows that play has stopped.
				foreach (var mode in new[] { "All", "Series", "Single" })
				{
					var data = Settings.Default.GameData;
					game.AndSearch(() => game.Menu("AutoPlay", mode));
					Assert.NotEqual(data, Settings.Default.GameData);
					Assert.False(game.Form.ContextMenuStrip.Enabled);
					game.Press(Keys.Escape);
					Assert.True(game.Form.ContextMenuStrip.Enabled);
					data = Settings.Default.GameData;
					GameDriver.Pump(1500);
					Assert.Equal(data, Settings.Default.GameData);
				}
			}
		}

		[Fact]
		public void AutoOpenSolvesTheGeneratedBoardAndLogsEachStep()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// Seed 11's Hard rows generate well within the grid's sweep-in.
				game.Receive(11, level: 1);
				// "Add Hard" in the log shows that the received board has Hard rows. Auto Open
				// must therefore log both easy-blank steps and hard mine-or-blank steps, each with
				// its cell.
				Assert.Contains("Add Hard", game.LogText);
				game.Menu("Auto Open");
				Assert.Matches(@"Easy Blank  \(\d+,\d+\)", game.LogText);
				Assert.Matches(@"Hard (Mine|Blank) \(\d+,\d+\)", game.LogText);
			}
		}

		[Fact]
		public void RevalidateShowsThenOpensEachStepAndBackspaceStartsOver()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// Revalidate marks the next step in magenta. Space opens it and clears the
				// magenta, and a second Space marks the following step. Backspace starts over, so
				// the screen must then match the first shot.
				var client = game.Form.ClientRectangle;
				game.Menu("Revalidate");
				var first = game.Shot();
				Assert.True(GameDriver.Any(first, client, Color.Magenta));
				Assert.False(game.Form.ContextMenuStrip.Enabled);

				game.Press(Keys.Space);
				var opened = game.Shot();
				Assert.False(GameDriver.Any(opened, client, Color.Magenta));
				game.Press(Keys.Space);
				Assert.True(GameDriver.Any(game.Shot(), client, Color.Magenta));

				game.Press(Keys.Back);
				Assert.True(GameDriver.Same(first, game.Shot()));
			}
		}

		[Fact]
		public void ContinuePlaysOnAfterABlowUp()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// Immortal starts checked in developer mode. Once it is unchecked, clicking the
				// cell that Openable gives for true must end the game, which the test sees when
				// Give Up becomes disabled.
				game.Menu("Immortal");
				Assert.False(game.Item("Immortal").Checked);
				var board = game.Board();
				game.Click(GameDriver.Openable(board, true).First());
				GameDriver.Until(() => !game.Item("Give Up").Enabled);

				// Continue must re-enable Give Up and keep the same board, checked by RandomSeed.
				// A safe cell taken from the board read before the blow-up must then still open.
				game.Menu("Continue");
				Assert.True(game.Item("Give Up").Enabled);
				var safe = GameDriver.Openable(board, false).First();
				game.AndSearch(() => game.Click(safe));
				Assert.Equal(board.RandomSeed, game.Board().RandomSeed);
				Assert.True(game.Board()[safe].Opened);
			}
		}

		[Fact]
		public void GenerateThousandLogsOnlyEachBoardsTiming()
		{
			GameDriver.Defaults(level: 2);
			using (var game = new GameDriver(developer: true))
			{
				// Flushing first moves pending text into the log, so start marks the length just
				// before Generate 1000. The new text must be exactly 1000 lines, each a single
				// timing line for one board, and MinLevel must be 0 afterwards.
				ConsoleLog.FlushBuffer();
				var start = game.LogText.Length;
				game.Menu("Generate 1000");
				GameDriver.Until(() => game.LogText.Length > start);
				var lines = game.LogText.Substring(start).Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(1000, lines.Length);
				Assert.All(lines, line => Assert.Matches(@"^Add Easy 1 Generate Row [\d.]+ms$", line));
				Assert.Equal(0, ConsoleLog.MinLevel);
			}
		}

		[Fact]
		public void ShowCaptionDrawsTheTextForItsSeconds()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				var before = game.Shot();
				// The handler fills the dialog when it appears and presses OK, so the Show Caption
				// call returns with the caption set. Red text must appear and pixel (5,5) must
				// differ from before. With a one-second interval, the screen must match the
				// earlier shot after a 1.5 s pump.
				GameDriver.OnShown<CaptionForm>(form =>
				{
					form.Controls["CaptionTextBox"].Text = "MINES\r\nAHEAD";
					((NumericUpDown)form.Controls["SizeNumericUpDown"]).Value = 40;
					form.Controls["ColorButton"].BackColor = Color.Red;
					((NumericUpDown)form.Controls["IntervalNumericUpDown"]).Value = 1;
					GameDriver.ClickButton(form, "OK");
				});
				game.Menu("Show Caption");
				var shown = game.Shot();
				Assert.True(GameDriver.Any(shown, game.Form.ClientRectangle, Color.Red));
				Assert.NotEqual(before.GetPixel(5, 5), shown.GetPixel(5, 5));
				GameDriver.Pump(1500);
				Assert.True(GameDriver.Same(before, game.Shot()));
			}
		}

		[Fact]
		public void DroppedImagesShowOneAtEachActivationInTheirNumbersOrder()
		{
			GameDriver.Defaults();
			// A one-second interval lets each image disappear within the 1.3 s pumps below.
			Settings.Default.CaptionIntervalSec = 1;
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			using (var game = new GameDriver(developer: true))
			{
				string png(string name, Color color, Size pixels)
				{
					var path = Path.Combine(folder, name);
					using (var bitmap = new Bitmap(pixels.Width, pixels.Height))
					{
						using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(color);
						bitmap.Save(path, ImageFormat.Png);
					}
					return path;
				}
				// shown reads pixel (5,5), which any image of the client area's size covers.
				int shown() => game.Shot().GetPixel(5, 5).ToArgb();
				var size = game.Form.ClientSize;
				var board = shown();

				game.Drop(png("solo.png", Color.Red, size));
				Assert.Equal(Color.Red.ToArgb(), shown());
				GameDriver.Pump(1300);
				Assert.Equal(board, shown());

				// The three files dropped together show nothing at once. Each activation then
				// shows the next one in the order of the number before the underscore: 2, then 3,
				// then 10, not name order. The 10x10 image leaves the board's pixel showing at its
				// turn.
				game.Drop(png("10_b.png", Color.Blue, size), png("2_a.png", Color.Lime, size), png("3_small.png", Color.Yellow, new Size(10, 10)));
				Assert.Equal(board, shown());
				var order = new List<int>();
				foreach (var _ in Enumerable.Range(0, 3))
				{
					game.Raise("OnActivated");
					order.Add(shown());
					GameDriver.Pump(1300);
				}
				Assert.Equal(new[] { Color.Lime.ToArgb(), board, Color.Blue.ToArgb() }, order);
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void LogWindowShowsTheGameAndEmptiesOnClearAndDelete()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				// The log window is open from the start and holds the game's "[M]" text. After it
				// is closed, Open Log must show one again, with the Clear and Mark buttons lying
				// wholly inside its client area.
				Assert.Contains("[M]", game.LogText);
				ConsoleLog.TargetForm.Close();
				game.Menu("Open Log");
				var log = ConsoleLog.TargetForm;
				Assert.True(log.Visible);
				var box = (TextBox)log.Controls["LogTextBox"];
				Assert.All(new[] { "ClearButton", "MarkButton" }, name => Assert.True(log.ClientRectangle.Contains(log.Controls[name].Bounds), name));

				// After a click, the log must gain a BruteForceGroup timing line and an "Open
				// (x,y)" entry. The cell's center is x*COL+16 across and (y-1)*COL+16 down, so for
				// Open (3,5) it is 3*COL+16 and 4*COL+16.
				game.AndSearch(() => game.Click(GameDriver.Openable(game.Board(), false).First()));
				Assert.Matches(@"BruteForceGroup [\d.]+ms (clue:|■)", box.Text);
				var open = Regex.Match(box.Text, @"Open \((\d+),(\d+)\)");
				Assert.True(open.Success);
				var center = new Point(int.Parse(open.Groups[1].Value) * GameDriver.COL + 16, (int.Parse(open.Groups[2].Value) - 1) * GameDriver.COL + 16);
				var plain = game.Shot().GetPixel(center.X, center.Y);
				// The caret goes two characters into the Open entry and a mouse move is raised.
				// Mark must then change the pixel at that cell's center.
				box.Select(open.Index + 2, 0);
				GameDriver.Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
				GameDriver.ClickButton(log, "Mark");
				Assert.NotEqual(plain, game.Shot().GetPixel(center.X, center.Y));
				GameDriver.ClickButton(log, "Clear");
				Assert.Equal(string.Empty, box.Text);

				// Text added after Clear must also be emptied by the Delete key.
				log.AddLog("more");
				GameDriver.Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Delete));
				Assert.Equal(string.Empty, box.Text);
			}
		}

		[Fact]
		public void SavedPatternLoadsBack()
		{
			GameDriver.Defaults();
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".msup");
			using (var game = new GameDriver(developer: true))
			{
				// fileDialog arms a handler for the next form with the given title. It types the
				// path into that form's editable combo box and presses the named button, so the
				// following menu call completes without a user.
				void fileDialog(string title, string button)
				{
					GameDriver.OnShown<Form>(dialog =>
					{
						GameDriver.Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
						GameDriver.ClickButton(dialog, button);
					}, dialog => dialog.Text == title);
				}
				var data = Settings.Default.GameData;
				fileDialog("Save As", "Save");
				game.Menu("Save Pattern");
				Assert.Equal(data, File.ReadAllText(path));

				// Start deals a different board, so it is loading the file that must bring
				// GameData back to the saved text.
				game.AndSearch(() => game.Menu("Start"));
				Assert.NotEqual(data, Settings.Default.GameData);
				fileDialog("Open", "Open");
				game.Menu("Load Pattern");
				Assert.Equal(data, Settings.Default.GameData);
			}
			File.Delete(path);
		}

		[Fact]
		public void ClueMarksTheDeducibleCellsAndPlayGoesOn()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				var board = game.Board();
				// Clue must mark exactly the cells that a full BruteForceGroup search of the board
				// fixes. The game must not end and GameData must not change.
				var data = Settings.Default.GameData;
				game.Menu("Clue");
				GameJobTests.AssertMarked(game.Shot(), board, new BruteForceGroup(board, false, new List<Point>()).GetAllClue());
				Assert.True(game.Item("Give Up").Enabled);
				Assert.Equal(data, Settings.Default.GameData);
			}
		}

		[Fact]
		public void ImmortalSaysOuchAndPlayGoesOn()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver(developer: true))
			{
				var board = game.Board();
				var data = Settings.Default.GameData;
				// The handler records the message box text and closes it. Clicking a mine must say
				// "Ouch !!" and leave GameData as it was, and a safe cell must still open
				// afterwards.
				string message = null;
				GameDriver.OnMessage(box =>
				{
					message = GameDriver.Message(box);
					GameDriver.ClickButton(box, "OK");
				});
				game.Click(GameDriver.Openable(board, true).First());
				Assert.Contains("Ouch !!", message);
				Assert.Equal(data, Settings.Default.GameData);

				var safe = GameDriver.Openable(board, false).First();
				game.AndSearch(() => game.Click(safe));
				Assert.True(game.Board()[safe].Opened);
			}
		}
	}
}
