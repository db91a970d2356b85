/*
 * Passes text, caption, buttons and icon to the Windows Forms MessageBox and returns the user's
 * choice.
 */
using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
	/// <summary>
	/// The client's message box.
	/// </summary>
	public static class PELDEBEXMessageBox
	{
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
}
