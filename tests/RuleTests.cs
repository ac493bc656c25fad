/*
 * Checks the game's rules on its own types, mostly without a form: Panel generation, flooding,
 * residue and saves, then LayerSet, SyncKey, SoundRepeater, Level and Strictness, and the caption
 * image order. Generated builds a seeded board, and SolvesAboveTheMargin runs the easy and
 * brute-force steps on a copy of it. The last test alone runs a GameDriver, in developer mode, to
 * mark cells named in selected log text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MSU.Tests
{
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		private static Panel Generated(int level, int seed, int width = 10)
		{
			// RandomSeed is set before GenerateRows, so the same seed replays the same rows.
			var panel = new Panel(width, GameDriver.HeightOf(width), new Level { IntValue = level }) { RandomSeed = seed };
			panel.GenerateRows(CancellationToken.None);
			return panel;
		}

		/// <summary>
		/// Solves a copy as the generator does: easy rules, then brute force where allowed.
		/// </summary>
		private static bool SolvesAboveTheMargin(Panel source, bool bruteForce)
		{
			// Works on a copy so the source board stays as generated.
			var panel = new Panel(source);
			while (true)
			{
				panel.OpenAllEasyClue(false);
				// Any opened blank restarts the loop with the easy rules before brute force is
				// tried.
				if (panel.OpenFirstEasyBlank().Any()) continue;
				var point = bruteForce ? new BruteForceGroup(panel, true).GetFirstFixedPoint() : null;
				if (point == null) break;
				// A fixed point is opened by setting its flag alone, without flooding.
				panel[point.Value].Opened = true;
			}
			// Success means every cell that EnumPos(0, 2) yields is open.
			return panel.EnumPos(0, 2).All(p => panel[p].Opened);
		}

		[Fact]
		public void GenerateRowsFitsEachLevelAndASeedReplaysTheRows()
		{
			foreach (var level in new[] { 0, 1, 2 })
			{
				var panel = Generated(level, 11, 8);
				// An 8-wide board has HeightOf(8) = 14 visible rows, plus one above and two below:
				// 17.
				Assert.Equal(1 + 14 + 2, panel.TrueHeight);
				Assert.All(panel.EnumPos(0).Where(p => p.Y < 3), p => Assert.True(panel[p].Opened && !panel[p].Mine));
				Assert.Equal(panel.DumpPanel(), Generated(level, 11, 8).DumpPanel());
			}
			// Seed 11 at level 0 is solved by the easy rules alone, while at level 1 it needs
			// brute force.
			Assert.True(SolvesAboveTheMargin(Generated(0, 11, 8), false));
			Assert.False(SolvesAboveTheMargin(Generated(1, 11, 8), false));
			Assert.True(SolvesAboveTheMargin(Generated(1, 11, 8), true));
		}

		[Fact]
		public void OpenCellFloodsOverCellsWithoutMinesAndStopsAtNumbers()
		{
			var panel = Generated(2, 1, 8);
			foreach (var p in panel.EnumPos(0))
			{
				// Mines lie on row 6 only, and rows 0 to 2 are open.
				panel[p].Mine = p.Y == 6;
				panel[p].Opened = p.Y < 3;
			}
			// Rows 3 and 4 have no mine beside them and keep the flood going; row 5 touches row 6,
			// so its numbers stop it, and rows 3 to 5 (24 cells) open.
			var opened = panel.OpenCell(new Point(7, 3));
			Assert.Equal(panel.EnumPos(3).Where(p => p.Y < 6), opened.OrderBy(p => p.Y).ThenBy(p => p.X));
			Assert.All(panel.EnumPos(6), p => Assert.False(panel[p].Opened));
			// A cell that is already open opens nothing more.
			Assert.Empty(panel.OpenCell(new Point(0, 3)));
		}

		[Fact]
		public void ResidueIsTheMinesChainedToTheSeedRow()
		{
			var panel = Generated(2, 1, 8);
			var seedRow = panel.TrueHeight - 3;
			foreach (var p in panel.EnumPos(0)) panel[p].Mine = false;
			// With no mines at all, the highest residue is TrueHeight - 2, one row under seedRow.
			Assert.Equal(panel.TrueHeight - 2, panel.GetHeighestResidue(panel.DetectResidueMines()));

			// Each chained mine touches the next diagonally, climbing from the seed row; the apart
			// mines touch none of them, and one lies below the seed row.
			var chained = new[] { new Point(2, seedRow), new Point(3, seedRow - 1), new Point(4, seedRow - 2) };
			var apart = new[] { new Point(0, seedRow - 2), new Point(6, seedRow + 1) };
			foreach (var p in chained.Concat(apart)) panel[p].Mine = true;
			var residue = panel.DetectResidueMines();
			Assert.All(chained, p => Assert.True(residue[p.X, p.Y]));
			Assert.All(apart, p => Assert.False(residue[p.X, p.Y]));
			// The top of the chain, two rows above the seed row, is the highest residue.
			Assert.Equal(seedRow - 2, panel.GetHeighestResidue(residue));
		}

		[Fact]
		public void SerializedBoardComesBackWithItsScoreSeedsAndCells()
		{
			var panel = Generated(2, 3, 8);
			panel.Score = 12;
			panel.OpenCell(GameDriver.Openable(panel, false).First());
			// The copy's size and level match the source: 8 wide, 14 rows, and No Adjustment as
			// level 2.
			var copy = new Panel(8, 14, new Level { NoAdjustment = true });
			Assert.True(copy.Deserialize(panel.Serialize()));
			Assert.Equal(12, copy.Score);
			Assert.Equal(panel.RandomSeed, copy.RandomSeed);
			Assert.Equal(panel.DumpPanel(), copy.DumpPanel());

			Assert.False(copy.Deserialize(string.Empty));
			Assert.False(copy.Deserialize("not a save!"));
			// A Base64 text of 16 bytes that are not a save.
			Assert.False(copy.Deserialize(System.Convert.ToBase64String(new byte[16])));
			// The save of a panel that was never generated is refused as well.
			Assert.False(copy.Deserialize(new Panel(8, 14, new Level()).Serialize()));
		}

		[Fact]
		public void LayersSerializeSupplyAndScroll()
		{
			var layers = new LayerSet(265, 479, 7);
			// The last layer must reach past the depth: its depth plus its highest middle, less
			// half its width.
			bool reaches(LayerSet set, int depth) { var last = set.LayerList.Last(); return depth < last.Depth + last.Middles.Min(p => p.Y) - last.Width / 2; }
			Assert.True(layers.Available);
			Assert.True(reaches(layers, 479));

			var copy = new LayerSet(layers.Serialize());
			Assert.True(copy.Available);
			Assert.Equal(layers.Serialize(), copy.Serialize());
			layers.Supply(2000);
			// Both sets supply alike, so a restored set continues as the set it came from.
			copy.Supply(2000);
			Assert.True(reaches(layers, 2000));
			Assert.Equal(layers.Serialize(), copy.Serialize());

			var depths = layers.LayerList.ToDictionary(l => l, l => l.Depth);
			layers.ScrollAndReject(500);
			Assert.All(layers.LayerList, l => Assert.Equal(depths[l] - 500, l.Depth));
			// Only layers whose depth plus lowest middle plus half width stays above zero are
			// kept, in their order.
			Assert.Equal(depths.Keys.Where(l => 0 < l.Depth + l.Middles.Max(p => p.Y) + l.Width / 2), layers.LayerList);
			Assert.True(layers.LayerList.Count < depths.Count);

			// A text with no layer, a non-numeric field or a malformed layer leaves the set
			// unavailable.
			Assert.False(new LayerSet("265 7").Available);
			Assert.False(new LayerSet("265 x " + copy.LayerList[0].Serialize()).Available);
			Assert.False(new LayerSet("265 7 0:80:256,100,92:0,0:-80,0_103,0").Available);
		}

		[Fact]
		public void SyncKeyRoundTripsAndRefusesAnotherTimeUnlessAnytime()
		{
			foreach (var seed in new[] { 0, 1, int.MaxValue })
			{
				var key = new SyncKey { RandomSeed = seed, PanelWidthIndex = 4, PanelLevel = new Level { Hard = true }, PanelStrictness = new Strictness { Ultimate = true } };
				key.Encode();
				var back = new SyncKey { KeyValue = key.KeyValue };
				Assert.True(back.Decode(false));
				Assert.Equal(seed, back.RandomSeed);
				Assert.Equal(4, back.PanelWidthIndex);
				Assert.True(back.PanelLevel.Hard);
				Assert.True(back.PanelStrictness.Ultimate);
				// Each key is encoded a millisecond after the one before.
				Thread.Sleep(1);
			}

			var issued = new SyncKey { RandomSeed = 777, PanelWidthIndex = 1, PanelLevel = new Level { Easy = true }, PanelStrictness = new Strictness { Standard = true } };
			issued.Encode();
			// A key whose time bits say another time: the same board, refused unless anytime.
			var stale = Enumerable.Range(0, 62).Select(bit => issued.KeyValue ^ (1L << bit)).Where(value =>
			{
				var anytime = new SyncKey { KeyValue = value };
				return anytime.Decode(true) && anytime.RandomSeed == 777 && anytime.PanelWidthIndex == 1 && anytime.PanelLevel.Easy && anytime.PanelStrictness.Standard;
			}).ToList();
			Assert.NotEmpty(stale);
			Assert.Contains(stale, value => !new SyncKey { KeyValue = value }.Decode(false));
		}

		[Fact]
		public void SoundRepeaterRepeatsTheDataAndSpreadsItsTime()
		{
			// 43 bytes is shorter than the 44-byte header that the assertions below count, and it
			// is refused.
			Assert.False(new SoundRepeater(new MemoryStream(new byte[43])).Available);
			var repeater = new SoundRepeater(Properties.Resources.bomb);
			Assert.True(repeater.Available);
			var data = Properties.Resources.bomb.Length - 44;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			var stream = repeater.Repeat(3, "Bomb").Stream;
			var repeated = clock.ElapsedMilliseconds;
			var bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);
			// The output is the header plus three copies of the data; the test expects the total
			// length at offset 4 and the data length at offset 40.
			Assert.Equal(44 + 3 * data, bytes.Length);
			Assert.Equal(44 + 3 * data, System.BitConverter.ToInt32(bytes, 4));
			Assert.Equal(3 * data, System.BitConverter.ToInt32(bytes, 40));

			// The play time of the three repeats is spread over the repeats left.
			var playMs = 3 * data * 1000L / System.BitConverter.ToInt32(bytes, 28);
			Assert.InRange(playMs, 250, 350);
			foreach (var left in new[] { 3, 2, 1 })
			{
				var before = clock.ElapsedMilliseconds;
				var interval = repeater.ComputeIntervalMs();
				var after = clock.ElapsedMilliseconds;
				// The clock readings before and after the call bound it: remaining play time
				// divided by the repeats left, with 2 ms either side.
				Assert.InRange(interval, (playMs - after) / left - 2, (playMs + repeated - before) / left + 2);
			}
			// After three intervals no repeat is left, and the interval is 1.
			Assert.Equal(1, repeater.ComputeIntervalMs());
		}

		[Fact]
		public void LevelAndStrictnessKeepTheirIntValues()
		{
			Assert.Equal(new[] { 0, 1, 2 }, new[] { new Level { Easy = true }, new Level { Hard = true }, new Level { NoAdjustment = true } }.Select(l => l.IntValue));
			// Values out of range fall back: 7 gives No Adjustment, and for Strictness 3 and -1
			// give Excuse.
			Assert.Equal(new[] { "Easy", "Hard", "No Adjustment", "No Adjustment" }, new[] { 0, 1, 2, 7 }.Select(i => new Level { IntValue = i }.Text));
			var level = new Level { Hard = true };
			level.Easy = false;
			// Clearing Easy on a Hard level leaves Hard set.
			Assert.True(level.Hard);

			Assert.Equal(new[] { 0, 1, 2 }, new[] { new Strictness { Excuse = true }, new Strictness { Standard = true }, new Strictness { Ultimate = true } }.Select(s => s.IntValue));
			Assert.Equal(new[] { "Excuse", "Standard", "Ultimate", "Excuse", "Excuse" }, new[] { 0, 1, 2, 3, -1 }.Select(i => new Strictness { IntValue = i }.Text));
			var ultimate = new Strictness { IntValue = 2 };
			// Ultimate carries both NoSloppy and Uproot, and it equals an Ultimate built by flag.
			Assert.True(ultimate.NoSloppy && ultimate.Uproot);
			Assert.Equal(new Strictness { Ultimate = true }, ultimate);
		}

		[Fact]
		public void CaptionImagesSortByTheirFileNamesLeadingNumber()
		{
			// Only the file name counts. "/tmp/3x.png" gives 3, while "/tmp/99/a.png" gives 0
			// because its name starts with a letter. A number past the int range also gives 0.
			Assert.Equal(new[] { 12, 3, 0, 0, 0 }, new[] { "12_a.png", "/tmp/3x.png", "/tmp/99/a.png", "abc.png", "99999999999_x.png" }.Select(GameForm.CaptionImageNameToInt));
		}

		[Fact]
		public void MarkTakesTheCellsOfTheSelectionWithTwoWholeNumbers()
		{
			GameDriver.Defaults();
			// Developer mode is entered by the letters the constructor types.
			using (var game = new GameDriver(developer: true))
			{
				var log = ConsoleLog.TargetForm;
				var box = (TextBox)log.Controls["LogTextBox"];
				box.Clear();
				// The pairs are (1,3), plain; (2,-1), negative; (a,4), not a number; ( 3 , 4),
				// with spaces; and (5,5) on the next line.
				log.AddLog("x (1,3) (2,-1) (a,4) ( 3 , 4)\r\nnext (5,5)\r\n");
				var plain = game.Shot();
				// The selection ends before "next", so (5,5) lies outside it.
				box.Select(0, box.Text.IndexOf("next"));
				GameDriver.Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
				GameDriver.ClickButton(log, "Mark");
				var shot = game.Shot();
				var board = game.Board();
				// A cell counts as marked when its centre pixel differs between the shots before
				// and after Mark.
				var marked = board.EnumPos(1).Where(p => p.Y <= board.Height && plain.GetPixel(p.X * GameDriver.COL + 16, (p.Y - 1) * GameDriver.COL + 16) != shot.GetPixel(p.X * GameDriver.COL + 16, (p.Y - 1) * GameDriver.COL + 16));
				// Of the pairs selected, only the two with non-negative whole numbers mark cells,
				// and spaces inside the brackets are allowed.
				Assert.Equal(new[] { new Point(1, 3), new Point(3, 4) }, marked);
			}
		}
	}
}
