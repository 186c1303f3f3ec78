namespace IXVEVO.Fms.Proxy.UI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows.Forms;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Sets the cue text of text boxes.
    /// </summary>
    public static class TextBoxExtensions
    {
        /// <summary>
        /// Cue banners are sent to the native edit control behind the TextBox, so the text is shown
        /// only while the box is empty and does not become the Text value.
        /// </summary>
        private const int EM_SETCUEBANNER = 0x1501;
        //this is not used, keeping it in case we need to get text back.
        private const int EM_GETCUEBANNER = 0x1502;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "IXVEVO.Fms.Proxy.UI.TextBoxExtensions+SafeNativeMethods.SendMessage(System.IntPtr,System.Int32,System.Int32,System.String)")]
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static void SetCueText(this TextBox textBox, string cueText)
        {
            // A null text box is ignored so callers can apply cue text without checking first.
            if (textBox == null)
            {
                return;
            }
            // Reading Handle creates the native window if it does not exist yet. Any failure from
            // that or from SendMessage is swallowed because a missing cue text is only cosmetic.
            try
            {
                // The return value of SendMessage is ignored. wParam is zero, so the cue is hidden
                // once the box has focus.
                SafeNativeMethods.SendMessage(textBox.Handle, EM_SETCUEBANNER, IntPtr.Zero, cueText);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This interfaces holds the SetCueBanner function used by <see cref="SetCueText"/> to display
        /// the 'grayed-out' text watermark indicator in the TextBoxBase input field.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            /// <summary>
            /// Sets exports a function named SendMessage that sets the EM_SETCUEBANNER Windows Edit control message
            /// </summary>
            /// <param name="hWnd">Focus handle to Text Box</param>
            /// <param name="msg">The message you want the TextBox to perform (EM_SETCUEBANNER)</param>
            /// <param name="wParam">not used in this case</param>
            /// <param name="lParam">Text in a string you want to display as the cue text</param>
            /// <returns>The int pointer if EM_GETCUEBANNER was passed via msg</returns>
            [SuppressMessage("Microsoft.Security", "CA5122:PInvokesShouldNotBeSafeCriticalFxCopRule")]
            [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);
        }
    }
}
