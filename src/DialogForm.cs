using System.Windows.Forms;

namespace MSU
{
	/// <summary>
	/// The form that the program's dialogs and its log window derive from.
	/// </summary>
	public class DialogForm : Form
	{
	}
}
