/*
 * Checks CaptionForm and InfoForm by arming GameDriver.OnShown handlers that fill in and close
 * each dialog as it appears, then reading back what the dialog returns.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MSU.Properties;
using Xunit;

namespace MSU.Tests
{
	public class DialogTests
	{
		[Fact]
		public void CaptionFormGivesWhatWasEnteredOnOkAndNothingOnCancel()
		{
			GameDriver.Defaults();
			// CaptionIntervalSec sets the interval box's starting value, so Interval must come
			// back as 3 although the handler never touches that box. The color is left as is, so
			// TextColor must equal the button's back color, and OK always sets Image to null.
			Settings.Default.CaptionIntervalSec = 3;
			using (var form = new CaptionForm())
			{
				GameDriver.OnShown<CaptionForm>(f =>
				{
					f.Controls["CaptionTextBox"].Text = "one\r\ntwo";
					((NumericUpDown)f.Controls["SizeNumericUpDown"]).Value = 30;
					GameDriver.ClickButton(f, "OK");
				});
				Assert.Equal(DialogResult.OK, form.ShowDialog());
				Assert.Equal("one\r\ntwo", form.Caption.Text);
				Assert.Equal(30, form.Caption.Size);
				Assert.Equal(3, form.Caption.Interval);
				Assert.Equal(form.Controls["ColorButton"].BackColor, form.Caption.TextColor);
				Assert.Null(form.Caption.Image);
			}

			// An interval below one second would stop GameForm's timer.
			Settings.Default.CaptionIntervalSec = 0;
			// The constructor raises a setting of 0 to the box's minimum of 1, and Cancel leaves
			// Caption null.
			using (var form = new CaptionForm())
			{
				decimal interval = 0;
				GameDriver.OnShown<CaptionForm>(f =>
				{
					interval = ((NumericUpDown)f.Controls["IntervalNumericUpDown"]).Value;
					GameDriver.ClickButton(f, "Cancel");
				});
				Assert.Equal(DialogResult.Cancel, form.ShowDialog());
				Assert.Equal(1, interval);
				Assert.Null(form.Caption);
			}
		}

		[Fact]
		public void InformationShowsNameAndVersionAndClosesOnOk()
		{
			GameDriver.Defaults();
			using (var game = new GameDriver())
			{
				string shown = null;
				GameDriver.OnShown<InfoForm>(f =>
				{
					// The label texts are joined, so the check passes wherever the name and
					// version sit. They must contain the assembly's product and informational
					// version, and no InfoForm may stay open after OK.
					shown = string.Concat(GameDriver.Controls(f).OfType<Label>().Select(l => l.Text));
					GameDriver.ClickButton(f, "OK");
				});
				game.Menu("Information");
				var assembly = typeof(GameForm).Assembly;
				Assert.Contains(assembly.GetCustomAttribute<AssemblyProductAttribute>().Product, shown);
				Assert.Contains(assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, shown);
				Assert.Empty(Application.OpenForms.OfType<InfoForm>());
			}
		}
	}
}
