using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Xunit;

namespace MSU.Tests
{
	public class BruteForceTests
	{
		/// <summary>
		/// A Hard board solved by the easy rules until they find nothing more, as the generator
		/// solves it.
		/// </summary>
		internal static Panel StuckHardBoard(int seed)
		{
			var panel = new Panel(10, 17, new Level { Hard = true }) { RandomSeed = seed };
			panel.GenerateRows(CancellationToken.None);
			do panel.OpenAllEasyClue(false); while (panel.OpenFirstEasyBlank().Any());
			return panel;
		}

		[Fact]
		public void SearchFixesTrueCellsAndShowsTheLayoutsOfTheOthers()
		{
			var panel = StuckHardBoard(3);
			var group = new BruteForceGroup(panel, false);

			var mine = group.GetFirstFixedPoint(true, false);
			var blank = group.GetFirstFixedPoint(false, true);
			Assert.True(panel[mine.Value].Mine);
			Assert.False(panel[blank.Value].Mine);

			var clues = group.GetAllClue();
			var border = panel.EnumHulls().SelectMany(h => panel.EnumNeighborPos(h)).Where(p => !panel[p].Opened).Distinct().ToList();
			var undecided = border.Except(clues).ToList();
			Assert.NotEmpty(undecided);
			foreach (var cell in undecided)
			{
				var layouts = group.GetPossiblePattern(cell);
				Assert.Contains(true, layouts[cell]);
				Assert.Contains(false, layouts[cell]);
				// The board's own layout is one of them.
				Assert.Contains(Enumerable.Range(0, layouts[cell].Length), i => layouts.All(kv => kv.Value[i] == panel[kv.Key].Mine));
			}

			var light = new BruteForceGroup(panel, true);
			Assert.Equal(clues, light.GetAllClue());
			Assert.Equal(mine, light.GetFirstFixedPoint(true, false));
			Assert.All(undecided, cell => Assert.Null(light.GetPossiblePattern(cell)));
		}

		/// <summary>
		/// Mines on every third cell of the closed row under three opened rows: every opened cell
		/// sees one mine, which fits the row shifted by one as well, so only the cells between
		/// the two layouts' mines are fixed.
		/// </summary>
		private static Panel EveryThirdMine(int width)
		{
			var panel = new Panel(width, 4, new Level { NoAdjustment = true }) { RandomSeed = 1 };
			panel.GenerateRows(CancellationToken.None);
			foreach (var x in Enumerable.Range(0, width)) panel[x, 3].Mine = x % 3 == 0;
			return panel;
		}

		[Fact]
		public void GroupsPastTheLimitAreNotSearched()
		{
			var group = new BruteForceGroup(EveryThirdMine(32), false, new List<Point>());
			Assert.Equal(Enumerable.Range(0, 32).Where(x => x % 3 == 2).Select(x => new Point(x, 3)), group.GetAllClue());
			Assert.Equal(2, group.GetPossiblePattern(new Point(0, 3))[new Point(0, 3)].Distinct().Count());

			var width = BruteForceTester.MAX_PISTILS + 2 - BruteForceTester.MAX_PISTILS % 3;
			group = new BruteForceGroup(EveryThirdMine(width), false, new List<Point>());
			Assert.Empty(group.GetAllClue());
			Assert.Null(group.GetPossiblePattern(new Point(0, 3)));
			Assert.Null(group.GetFirstFixedPoint());
		}
	}
}
