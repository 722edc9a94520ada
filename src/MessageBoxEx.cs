using System.Windows.Forms;

namespace UartIAPtool
{
    /// <summary>
    /// Shows the standard message box over the window that owns it.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
