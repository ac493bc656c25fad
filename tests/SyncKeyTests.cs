using System.Linq;
using System.Windows.Forms;
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	public class SyncKeyTests
	{
		/// <summary>
		/// Issues a key through the game's own dialog and returns the text it shows.
		/// </summary>
		internal static string Issue(GameDriver game)
		{
			string key = null;
			GameDriver.OnShown<SyncKeyDialog>(dialog =>
			{
				key = dialog.Controls["SyncKeyTextBox"].Text;
				GameDriver.ClickButton(dialog, "Close");
			});
			game.Menu("Sync Key", "Issue");
			return key;
		}

		internal static void Receive(GameDriver game, string key)
		{
			GameDriver.OnShown<SyncKeyDialog>(dialog =>
			{
				dialog.Controls["SyncKeyTextBox"].Text = key;
				GameDriver.ClickButton(dialog, "Receive");
			});
			game.AndSearch(() => game.Menu("Sync Key", "Receive"));
		}

		[Fact]
		public void ReceivedKeyPlaysUnderItsStrictness()
		{
			GameDriver.Defaults(strictness: 2);
			using (var game = new GameDriver())
			{
				var key = Issue(game);
				game.AndSearch(() => game.Menu("Strictness", "Excuse"));
				Assert.Equal("Strictness (Excuse)", game.Item("Strictness").Text);

				Receive(game, key);
				Assert.Equal("Strictness (Ultimate)", game.Item("Strictness").Text);
				Assert.True(game.Item("Strictness", "Ultimate").Checked);
				Assert.False(game.Item("Strictness", "Excuse").Checked);
				Assert.Equal(2, Settings.Default.Strictness);
			}
		}
	}
}
