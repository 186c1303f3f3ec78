namespace IXVEVO.Fms.Proxy.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// The message boxes the forms show, behind an interface.
    /// </summary>
    public interface IMessageBoxWrapper
    {
        DialogResult Show(string text);

        DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options);
    }
}
