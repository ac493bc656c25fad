using System.Windows.Forms;

namespace MSU
{
	/// <summary>
	/// Shows the program's name and version, as the assembly gives them.
	/// </summary>
	public partial class InfoForm : DialogForm
	{
		public InfoForm()
		{
			InitializeComponent();
			NameLabel.Text = Application.ProductName + " " + Application.ProductVersion;
		}
	}
}
