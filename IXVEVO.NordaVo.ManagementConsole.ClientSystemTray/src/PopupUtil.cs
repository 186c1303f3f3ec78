using System.Windows;
using System.Windows.Controls.Primitives;

namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// The kind of a balloon message (the pipe's balloon types).
    /// </summary>
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// The tray's one notification balloon, shown in a popup at the bottom right of the work area. Its callers run on
    /// the UI thread (the window's timers and the pipe calls, which WCF hands to the thread that opened the pipe).
    /// </summary>
    public sealed class PopupUtil
    {
        private static readonly PopupUtil instance = new PopupUtil();
        private Popup popup;

        public static PopupUtil PopupUtilInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// The balloon, or null until the first message is shown.
        /// </summary>
        public NotificationBalloon GetBalloonObject { get; private set; }

        /// <summary>
        /// True once CloseNotification closed the balloon (its close button, an answer, or the window when setup has ended),
        /// until the next message is shown.
        /// </summary>
        public bool IsUserClosed { get; private set; }

        public bool IsPopupOpen
        {
            get { return popup != null && popup.IsOpen; }
        }

        public void ShowNotification(string message, NotificationType notificationType, bool setmainpanelvisible, bool rebootrequired, bool hideCloseButton)
        {
            Open().SetMainPanelVisibleTrueFalse(message, notificationType, setmainpanelvisible, rebootrequired, hideCloseButton);
        }

        public void ShowOkCancelNotification(string message, NotificationType notificationType, string commandGuid, bool hideCloseButton)
        {
            Open().ShowOkCancelNotification(message, notificationType, commandGuid, hideCloseButton);
        }

        public void CloseNotification()
        {
            IsUserClosed = true;
            if (popup != null)
            {
                popup.IsOpen = false;
                GetBalloonObject.CleanAllPanels();
            }
        }

        private NotificationBalloon Open()
        {
            if (popup == null)
            {
                GetBalloonObject = new NotificationBalloon(this) { Width = 320, Height = 140, Background = SystemColors.InfoBrush };
                popup = new Popup
                {
                    Child = GetBalloonObject,
                    Placement = PlacementMode.AbsolutePoint,
                    HorizontalOffset = SystemParameters.WorkArea.Right - 320,
                    VerticalOffset = SystemParameters.WorkArea.Bottom - 140,
                };
            }
            IsUserClosed = false;
            popup.IsOpen = true;
            return GetBalloonObject;
        }
    }
}
