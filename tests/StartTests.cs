/*
 * Checks a first start that reads the saved settings, and the ConsoleLog buffer with and without a
 * LogForm. StartTests saves width 10, level 2 and strictness 1, then looks at the window size, the
 * menu texts and the first board. LogTests writes while no window is attached, from parallel tasks
 * and from a worker thread, and across a closed window.
 */
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MSU.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartTakesItsSettingsAndGeneratesTheFirstRows()
		{
			GameDriver.Defaults(width: 10, level: 2, strictness: 1);
			using (var game = new GameDriver())
			{
				// 10 cells wide and 17 rows at 33 pixels, plus one line and 16 more pixels in
				// height: 331 by 577.
				Assert.Equal(new Size(10 * 33 + 1, 17 * 33 + 1 + 16), game.Form.ClientSize);
				Assert.Equal("Size (10 x 17)", game.Item("Size").Text);
				Assert.True(game.Item("Size", "10 x 17").Checked);
				Assert.Equal("Level (No Adjustment)", game.Item("Level").Text);
				Assert.Equal("Strictness (Standard)", game.Item("Strictness").Text);
				Assert.True(game.Item("Silent").Checked);
				Assert.Equal("Minesweeper Unstoppable", game.Form.Text);

				var board = game.Board();
				// One row above, the 17 visible rows and two below.
				Assert.Equal(1 + 17 + 2, board.TrueHeight);
				Assert.All(board.EnumPos(0).Where(p => p.Y < 3), p => Assert.True(board[p].Opened && !board[p].Mine));
				Assert.All(board.EnumPos(3), p => Assert.False(board[p].Opened));
				Assert.Contains(board.EnumPos(3), p => board[p].Mine);
			}
		}
	}

	public class LogTests
	{
		[Fact]
		public void LogKeepsItsLevelsTextUntilAWindowTakesIt()
		{
			// Starts detached and cleared, so that earlier tests leave nothing in the buffer.
			ConsoleLog.TargetForm = null;
			ConsoleLog.ClearBufferIfLogClosed();
			// Level -1 is below MinLevel 0 and is dropped.
			ConsoleLog.Write("below", -1);
			Parallel.For(0, 4, t =>
			{
				foreach (var i in Enumerable.Range(0, 200)) ConsoleLog.WriteLine($"line {t}:{i}.");
			});
			// With no window attached, the flush keeps all 800 lines in the buffer.
			ConsoleLog.FlushBuffer();

			using (var game = new GameForm())
			{
				var log = new LogForm(game);
				log.Show();
				ConsoleLog.TargetForm = log;
				ConsoleLog.FlushBuffer();
				var text = log.Controls["LogTextBox"].Text;
				Assert.DoesNotContain("below", text);
				Assert.All(Enumerable.Range(0, 800), n => Assert.Contains($"line {n / 200}:{n % 200}.", text));

				ConsoleLog.MinLevel = 1;
				ConsoleLog.Write("per board", 1);
				ConsoleLog.WriteLine("detail");
				ConsoleLog.MinLevel = 0;
				ConsoleLog.WriteSplitter();
				text = log.Controls["LogTextBox"].Text;
				Assert.Contains("per board", text);
				// With MinLevel at 1, the line written at level 1 is kept and the plain WriteLine
				// is not.
				Assert.DoesNotContain("detail", text);

				var worker = new System.Threading.Thread(() => ConsoleLog.WriteLine("from a worker"));
				worker.Start();
				worker.Join();
				// A worker thread's line waits in the buffer until a write on the window's thread,
				// which then shows both lines in order.
				Assert.DoesNotContain("from a worker", log.Controls["LogTextBox"].Text);
				ConsoleLog.WriteLine("from the window's thread");
				Assert.Matches(@"from a worker\s+from the window's thread\s*$", log.Controls["LogTextBox"].Text);

				log.Close();
				Assert.Null(ConsoleLog.TargetForm);
				ConsoleLog.WriteLine("while closed");
				// Lines written while the window was closed are cleared, so the new window starts
				// empty.
				ConsoleLog.ClearBufferIfLogClosed();
				log = new LogForm(game);
				log.Show();
				ConsoleLog.TargetForm = log;
				ConsoleLog.FlushBuffer();
				Assert.Equal(string.Empty, log.Controls["LogTextBox"].Text);
				log.Close();
				log.Dispose();
			}
		}
	}
}
