using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// Shows the result file that a diagnostic command wrote (CommandResults\&lt;file&gt;_Result.xml).
    /// </summary>
    public class ResultWindow : Window
    {
        public ResultWindow(string resultPath)
        {
            Title = Path.GetFileName(resultPath);
            Width = 600;
            Height = 400;
            // File.ReadAllText runs in the constructor, so a missing or unreadable result file
            // throws here and no window is shown.
            Content = new TextBox
            {
                Text = File.ReadAllText(resultPath),
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
        }
    }
}
