/*
 * Tests that receiving a key reapplies the strictness it was issued under, undoing a later menu
 * change in both the menu and the saved settings.
 */
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	public class SyncKeyTests
	{
		[Fact]
		public void ReceivedKeyPlaysUnderItsStrictness()
		{
			GameDriver.Defaults(strictness: 2);
			using (var game = new GameDriver())
			{
				var key = game.Issue();
				// This change comes after Issue, so only the key can restore the earlier
				// strictness.
				game.AndSearch(() => game.Menu("Strictness", "Excuse"));
				Assert.Equal("Strictness (Excuse)", game.Item("Strictness").Text);

				game.Receive(key);
				Assert.Equal("Strictness (Ultimate)", game.Item("Strictness").Text);
				Assert.True(game.Item("Strictness", "Ultimate").Checked);
				Assert.False(game.Item("Strictness", "Excuse").Checked);
				Assert.Equal(2, Settings.Default.Strictness);
			}
		}
	}
}
