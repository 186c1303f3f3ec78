namespace IXVEVO.Fms.Proxy.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Forwards each call unchanged to the matching static MessageBox.Show overload, so dialogs go
    /// through IMessageBoxWrapper.
    /// </summary>
    public class MessageBoxWrapper : IMessageBoxWrapper
    {
        public DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
        }
    }
}
