/*
 * Plays the game through a live GameForm held by GameDriver and checks what a user would see or
 * what gets saved. Each test first resets the saved settings with GameDriver.Defaults. It then
 * acts by mouse, keys or context menu and reads the result from the saved board (Board), from a
 * painted Shot, or from menu items reopened with Item. Steps that end in a new hint search are
 * wrapped in AndSearch, so the next check sees the settled board, and a lost game shows as an
 * empty GameData. Tests of what persists dispose the driver, Reload the settings and start a
 * second driver.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	/// <summary>
	/// The jobs of the game's own menu and input, on a real GameForm.
	/// </summary>
	public class GameJobTests
	{
		/// <summary>
		/// Fill of a cell where an opened mine went off, looked for inside that cell's CellRect.
		/// </summary>
		internal static readonly Color FIRE = Color.FromArgb(220, 30, 20);
		/// <summary>
		/// Colour looked for anywhere on the form while a cleared board digs its mines.
		/// </summary>
		internal static readonly Color MINE = Color.FromArgb(40, 40, 40);

		/// <summary>
		/// Seed 9 of an 8-wide Easy board has safe cells at (2,3) and (3,3), side by side.
		/// </summary>
		private static readonly Point SafeA = new Point(2, 3), SafeB = new Point(3, 3);

		/// <summary>
		/// Safe cells that the hint search deduces now, as the game's own search finds them.
		/// </summary>
		internal static List<Point> DeducibleSafe(Panel board)
		{
			// The board passed in is read from the save, so its Mine flags tell which clues are
			// safe; rows beyond Height are dropped as Openable drops them.
			return new BruteForceGroup(board, false, new List<Point>()).GetAllClue().Where(p => p.Y <= board.Height && !board[p].Mine).ToList();
		}

		[Fact]
		public void MouseOpensDraggedCellsAndAMineEndsTheGame()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				// Seed 9 with the Defaults width of 8 and Easy level is the board that SafeA and
				// SafeB describe.
				game.Receive(9);
				game.AndSearch(() =>
				{
					// Pressing on one cell, dragging to its neighbour and releasing there opens
					// both cells, which the assertion after the search checks.
					game.MouseDown(SafeA);
					game.MouseMove(SafeB);
					game.MouseUp(SafeB);
				});
				var board = game.Board();
				Assert.True(board[SafeA].Opened && board[SafeB].Opened);

				// Openable with mine set picks a closed mine that borders an opened cell, so a
				// click reaches it.
				var mine = GameDriver.Openable(board, true).First();
				game.Click(mine);
				// The save is checked right after the click, without AndSearch: a lost game is
				// saved as empty data.
				Assert.Equal(string.Empty, Settings.Default.GameData);
				Assert.True(GameDriver.Any(game.Shot(), GameDriver.CellRect(mine), FIRE));
				// Item reopens the menu on each poll so its Opening refreshes Enabled; the test
				// waits for Give Up to turn off before clicking the ended game.
				GameDriver.Until(() => !game.Item("Give Up").Enabled);

				// A click after the loss deals a new random board, so the seed is no longer 9 and
				// SafeA is closed again.
				game.AndSearch(() => game.Click(SafeA));
				Assert.NotEqual(9, game.Board().RandomSeed);
				Assert.False(game.Board()[SafeA].Opened);
			}
		}

		[Fact]
		public void KeyboardMovesTheCursorPicksAndOpens()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				game.Receive(9);
				// The first arrow shows the cursor on (4,1); Down stops on the opened (4,2), then
				// on the closed (4,3).
				game.Press(Keys.Down);
				// The rectangle is the top pixel row over cell (4,1), 34 pixels from x 132 at y 0,
				// where that cell's cursor outline falls.
				Assert.True(GameDriver.Any(game.Shot(), new Rectangle(4 * GameDriver.COL, 0, GameDriver.COL + 1, 1), Color.Navy));
				game.Press(Keys.Down);
				game.Press(Keys.Down);
				// Two Lefts from (4,3) put the cursor on SafeA at (2,3).
				game.Press(Keys.Left);
				game.Press(Keys.Left);
				// Holding Space picks the cell under the cursor and Right extends the pick to
				// SafeB; releasing Space opens both, as the mouse drag does.
				game.KeyDown(Keys.Space);
				game.Press(Keys.Right);
				game.AndSearch(() => game.KeyUp(Keys.Space));
				var board = game.Board();
				Assert.True(board[SafeA].Opened && board[SafeB].Opened);
				// (4,3), which the cursor passed before Space went down, stays closed.
				Assert.False(board[4, 3].Opened);
			}
		}

		[Fact]
		public void ClearedBoardDigsItsMinesAndScrollsUp()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				var dug = false;
				// The caption gains " - " and the score once a board is cleared, which ends the
				// loop.
				while (!game.Form.Text.Contains(" - "))
				{
					// The board is read again each round because each click changes the save; an
					// empty list fails here rather than looping on nothing.
					var safe = GameDriver.Openable(game.Board(), false);
					Assert.NotEmpty(safe);
					var count = game.SearchCount;
					game.Click(safe[0]);
					GameDriver.Until(() =>
					{
						// Every poll of the wait paints a shot, so the mine colour counts if it is
						// seen at any moment of the wait.
						dug |= GameDriver.Any(game.Shot(), game.Form.ClientRectangle, MINE);
						return game.SearchCount > count;
					});
				}
				var board = game.Board();
				Assert.True(dug);
				Assert.True(0 < board.Score);
				Assert.Equal("Minesweeper Unstoppable - " + board.Score, game.Form.Text);
				// One row above, Height visible rows and two below is the shape a fresh board has;
				// the scrolled board keeps it and has openable cells again.
				Assert.Equal(1 + board.Height + 2, board.TrueHeight);
				Assert.NotEmpty(GameDriver.Openable(board, false));
			}
		}

		[Fact]
		public void BoardAndLayersComeBackOnTheNextStart()
		{
			GameDriver.Defaults();
			string data;
			Bitmap before;
			using (var game = new GameDriver())
			{
				// One opened cell makes the save differ from a fresh board's, so the second start
				// has something to restore.
				game.AndSearch(() => game.Click(GameDriver.Openable(game.Board(), false).First()));
				data = Settings.Default.GameData;
				before = game.Shot();
			}
			// Reload rereads the stored settings, as a new start of the game would.
			Settings.Default.Reload();
			using (var game = new GameDriver())
			{
				Assert.Equal(data, Settings.Default.GameData);
				// Identical pixels on the second start show that the board and its layers both
				// came back.
				Assert.True(GameDriver.Same(before, game.Shot()));
			}
			// A truncated save is still Base64 but no longer decrypts: a new board is dealt.
			var truncated = data.Substring(0, 24);
			Settings.Default.GameData = truncated;
			Settings.Default.Save();
			using (var game = new GameDriver())
			{
				// The game replaces the bad save with a new board; Board then asserts that the new
				// save deserializes.
				GameDriver.Until(() => Settings.Default.GameData != truncated);
				game.Board();
			}
		}

		[Fact]
		public void SizeMakesANewBoardAndIsRemembered()
		{
			GameDriver.Defaults();
			// Width 12 with its 20 rows at 33 pixels per cell plus one line, and 16 more pixels in
			// height, gives 397 by 677.
			var size = new Size(12 * 33 + 1, 20 * 33 + 1 + 16);
			using (var game = new GameDriver())
			{
				// Each label's second number is HeightOf the first: 8+4+2 = 14, 9+4+2 = 15, 10+5+2
				// = 17, 12+6+2 = 20, 15+7+2 = 24.
				Assert.Equal(new[] { "8 x 14", "9 x 15", "10 x 17", "12 x 20", "15 x 24" }, game.Item("Size").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
				var data = Settings.Default.GameData;
				game.AndSearch(() => game.Menu("Size", "12 x 20"));
				Assert.Equal(size, game.Form.ClientSize);
				Assert.Equal("Size (12 x 20)", game.Item("Size").Text);
				Assert.True(game.Item("Size", "12 x 20").Checked);
				Assert.False(game.Item("Size", "8 x 14").Checked);
				// A change of size deals and saves a new board.
				Assert.NotEqual(data, Settings.Default.GameData);
			}
			Settings.Default.Reload();
			Assert.Equal(12, Settings.Default.PanelWidth);
			using (var game = new GameDriver())
			{
				Assert.Equal(size, game.Form.ClientSize);
			}
		}

		[Fact]
		public void LevelMakesANewBoardAndIsRemembered()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				var data = Settings.Default.GameData;
				game.AndSearch(() => game.Menu("Level", "No Adjustment"));
				Assert.Equal("Level (No Adjustment)", game.Item("Level").Text);
				Assert.True(game.Item("Level", "No Adjustment").Checked);
				Assert.False(game.Item("Level", "Easy").Checked);
				Assert.NotEqual(data, Settings.Default.GameData);
			}
			Settings.Default.Reload();
			// No Adjustment is stored as 2, the IntValue that RuleTests also expects for it.
			Assert.Equal(2, Settings.Default.Level);
			using (var game = new GameDriver())
			{
				Assert.Equal("Level (No Adjustment)", game.Item("Level").Text);
			}
		}

		[Fact]
		public void StandardShowsTheLayoutsOfAGuessThenBlowsItUp()
		{
			// Level 2 is No Adjustment, where a board can need a guess.
			GameDriver.Defaults(level: 2);
			using (var game = new GameDriver())
			{
				game.AndSearch(() => game.Menu("Strictness", "Standard"));
				Assert.Equal("Strictness (Standard)", game.Item("Strictness").Text);
				Point? guess;
				while (true)
				{
					var board = game.Board();
					var group = new BruteForceGroup(board, false, new List<Point>());
					// A guess is an openable safe cell whose possible layouts give it two distinct
					// values, so neither value is forced; cells without layouts are skipped, and
					// the cell with the fewest layouts is taken.
					guess = GameDriver.Openable(board, false)
						.Select(p => new { p, layouts = group.GetPossiblePattern(p) })
						.Where(g => g.layouts != null && g.layouts[g.p].Distinct().Count() == 2)
						.OrderBy(g => g.layouts[g.p].Length).Select(g => (Point?)g.p).FirstOrDefault();
					if (guess != null) break;
					// While there is no guess, one deducible safe cell is opened and the search
					// repeats; First fails if no such cell remains.
					game.AndSearch(() => game.Click(DeducibleSafe(board).First()));
				}

				// The guess is safe in the saved board, yet under Standard the click ends the game
				// with fire on that very cell.
				game.Click(guess.Value);
				var blinked = false;
				GameDriver.Until(() =>
				{
					// Checked on every round of the wait, so the colour counts if it shows at any
					// moment before the save empties.
					blinked |= GameDriver.Any(game.Shot(), game.Form.ClientRectangle, Color.FromArgb(240, 230, 140));
					return Settings.Default.GameData == string.Empty;
				});
				Assert.True(blinked);
				Assert.True(GameDriver.Any(game.Shot(), GameDriver.CellRect(guess.Value), FIRE));
			}
		}

		[Fact]
		public void UltimateOpensOnlyWithEveryDeducibleSafeCell()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				game.AndSearch(() => game.Menu("Strictness", "Ultimate"));
				Assert.Equal("Strictness (Ultimate)", game.Item("Strictness").Text);
				var data = Settings.Default.GameData;
				var safe = DeducibleSafe(game.Board());
				// At least two safe cells are needed, so one can be clicked while another stays
				// closed.
				Assert.True(2 <= safe.Count);

				game.Click(safe[0]);
				// No search is expected here, so the test only pumps messages for 300 ms and then
				// finds the save unchanged.
				GameDriver.Pump(300);
				Assert.Equal(data, Settings.Default.GameData);

				// Once the rest are clicked, every one of the safe cells, the first included, is
				// open in the save.
				game.AndSearch(() => safe.Skip(1).ToList().ForEach(game.Click));
				var board = game.Board();
				Assert.All(safe, p => Assert.True(board[p].Opened));
			}
		}

		[Fact]
		public void SilentIsRemembered()
		{
			GameDriver.Defaults();
			// Defaults turns Silent on, so it is turned off here to see the menu switch it back
			// on.
			Settings.Default.Silent = false;
			Settings.Default.Save();
			using (var game = new GameDriver())
			{
				Assert.False(game.Item("Silent").Checked);
				game.Menu("Silent");
				Assert.True(game.Item("Silent").Checked);
			}
			Settings.Default.Reload();
			Assert.True(Settings.Default.Silent);
			using (var game = new GameDriver())
			{
				Assert.True(game.Item("Silent").Checked);
			}
		}

		[Fact]
		public void StartDealsANewRandomBoard()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				var before = game.Board();
				game.AndSearch(() => game.Click(GameDriver.Openable(before, false).First()));
				game.AndSearch(() => game.Menu("Start"));
				var after = game.Board();
				Assert.NotEqual(before.RandomSeed, after.RandomSeed);
				// No cell from row 3 on is open, so the new board starts untouched.
				Assert.All(after.EnumPos(3), p => Assert.False(after[p].Opened));
			}
		}

		[Fact]
		public void IssuedKeyHoldsTheFreshBoardInGroupsOfThreeAndIsCopied()
		{
			// Width 9 is index 1 in the Size list; level 2 is No Adjustment and strictness 1 is
			// Standard, and the decoded key must hold all three.
			GameDriver.Defaults(width: 9, level: 2, strictness: 1);
			using (var game = new GameDriver())
			{
				Assert.True(game.Item("Sync Key", "Issue").Enabled);
				var key = game.Issue();
				// The key is digits in groups of three with single spaces between them; the spaces
				// are removed before parsing.
				Assert.Matches(@"^\d{3}( \d{3})*$", key);
				Assert.Equal(key, Clipboard.GetText());
				var decoded = new SyncKey { KeyValue = long.Parse(key.Replace(" ", string.Empty)) };
				Assert.True(decoded.Decode(false));
				Assert.Equal(game.Board().RandomSeed, decoded.RandomSeed);
				Assert.Equal(1, decoded.PanelWidthIndex);
				Assert.True(decoded.PanelLevel.NoAdjustment);
				Assert.True(decoded.PanelStrictness.Standard);

				game.AndSearch(() => game.Click(GameDriver.Openable(game.Board(), false).First()));
				// Once a cell is opened the board is no longer fresh, and Issue is turned off.
				Assert.False(game.Item("Sync Key", "Issue").Enabled);
			}
		}

		[Fact]
		public void ReceivedKeyStartsItsBoardAndABadKeyIsRefused()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				game.Receive(4242, widthIndex: 2, level: 2);
				Assert.Equal(10, Settings.Default.PanelWidth);
				Assert.Equal(4242, game.Board().RandomSeed);
				// Width index 2 is 10 cells wide, and HeightOf(10) is 17 rows: 331 by 577 pixels.
				Assert.Equal(new Size(10 * 33 + 1, 17 * 33 + 1 + 16), game.Form.ClientSize);
				Assert.Equal("Size (10 x 17)", game.Item("Size").Text);
				Assert.Equal("Level (No Adjustment)", game.Item("Level").Text);

				var data = Settings.Default.GameData;
				string message = null;
				var stayed = false;
				GameDriver.OnShown<SyncKeyDialog>(dialog =>
				{
					dialog.Controls["SyncKeyTextBox"].Text = "123 45x";
					// This is set up inside the dialog's loop before Receive is clicked, because
					// the message box then runs its own modal loop; this timer finds the box there
					// and clicks OK, which lets ClickButton return.
					GameDriver.OnMessage(box =>
					{
						message = GameDriver.Message(box);
						GameDriver.ClickButton(box, "OK");
					});
					GameDriver.ClickButton(dialog, "Receive");
					// Read after the box has closed: a refused key leaves the dialog open.
					stayed = dialog.Visible;
					GameDriver.ClickButton(dialog, "Close");
				});
				game.Menu("Sync Key", "Receive");
				Assert.Contains("Bad Key", message);
				Assert.True(stayed);
				Assert.Equal(data, Settings.Default.GameData);
			}
		}

		[Fact]
		public void GiveUpEndsTheGameAndMarksTheDeducibleCells()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				var board = game.Board();
				// The clues are taken from the save before giving up, because Give Up empties it.
				var clues = new BruteForceGroup(board, false, new List<Point>()).GetAllClue();
				Assert.NotEmpty(clues);
				game.Menu("Give Up");
				Assert.Equal(string.Empty, Settings.Default.GameData);
				Assert.False(game.Item("Give Up").Enabled);
				AssertMarked(game.Shot(), board, clues);
			}
		}

		/// <summary>
		/// Lime rings on exactly the given cells, filled on mines.
		/// </summary>
		internal static void AssertMarked(Bitmap shot, Panel board, List<Point> cells)
		{
			foreach (var p in board.EnumPos(1).Where(p => p.Y <= board.Height))
			{
				var rect = GameDriver.CellRect(p);
				Assert.Equal(cells.Contains(p), GameDriver.Any(shot, rect, Color.Lime));
				// The pixel at offset 16 is the centre of a cell's 32-pixel inside; lime there
				// means a filled ring, which is expected only on mines.
				if (cells.Contains(p)) Assert.Equal(board[p].Mine, shot.GetPixel(rect.X + 16, rect.Y + 16).ToArgb() == Color.Lime.ToArgb());
			}
		}
	}
}
