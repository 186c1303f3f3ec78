/*
 * Shows a tray balloon that switches among three panels: a plain notification with a close image
 * or a progress indicator, a permission prompt for rebooting or installing, and an OK/Cancel
 * prompt tied to a command identifier. Callers pick the panel through SetMainPanelVisibleTrueFalse
 * or ShowOkCancelNotification, which run the change synchronously on the control's dispatcher.
 * Button handlers close the balloon through the PopupUtil owner and send the user's answer to the
 * CommunicationManager instance. NotificationTypeVal is bound with the control as its own
 * DataContext and raises PropertyChanged whenever it is set. The constructor, SetMessage, the two
 * show methods and the close-image handlers log exceptions through the top-layer policy, but the
 * four button handlers pass them on to the caller.
 */
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Image = System.Windows.Controls.Image;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// Interaction logic for NotificationBalloon.xaml
    /// </summary>
    public partial class NotificationBalloon : UserControl, INotifyPropertyChanged
    {
       
        /// <summary>
        /// Owner whose CloseNotification is called by the close image and by every button handler.
        /// </summary>
        private PopupUtil parent;

        /// <summary>
        /// Application main window; SetMainPanelVisibleTrueFalse writes its IsRebootRequired flag.
        /// </summary>
        private MainWindow newmainwindow = null;

        // String to store Notification type value
        private string notificationVal = String.Empty;
        /// <summary>
        /// Identifier stored by ShowOkCancelNotification and sent back with the OK or Cancel
        /// answer; CleanAllPanels resets it to empty, so an answer given after that carries an
        /// empty string.
        /// </summary>
        private string commandGuid = String.Empty;

        #region Constructor

        public NotificationBalloon(PopupUtil parentObj)
        {
            try
            {
                InitializeComponent();
                // The cast throws if the main window is not a MainWindow; that exception is caught
                // below and logged.
                newmainwindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                // Lets XAML bindings such as NotificationTypeVal resolve against this control.
                this.DataContext = this;
                parent = parentObj;
                // Information is the type shown until a caller sets another.
                NotificationTypeVal = NotificationType.Information.ToString();
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region PublicProperty

        
        /// <summary>
        /// Returns only the plain notification text; the OK/Cancel message is held in a separate
        /// control.
        /// </summary>
        public string GetMessage
        {
            get
            {
                return txtMessage.Text;
            }
        }

        public string NotificationTypeVal
        {
            get
            {
                return notificationVal;
            }
            set
            {
                notificationVal = value;
                // The property name passed here must match the binding path, or bound elements are
                // not refreshed.
                this.NotifyPropretyChanged("NotificationTypeVal");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method sets message and notification type for balloon message
        /// </summary>
        public void SetMessage(string message, NotificationType notificationType)
        {
            try
            {
                // Unlike the two show methods, this writes to the controls directly without the
                // dispatcher, so it must run on the UI thread.
                txtMessage.Text = message;
                NotificationTypeVal = notificationType.ToString();
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        /// <summary>
        /// This method takes input to decide if the notification to be displayed to the user
        /// </summary>
        public void SetMainPanelVisibleTrueFalse(string message, NotificationType notificationType, bool setmainpanelvisible, bool rebootrequired, bool hideCloseButton)
        {
            try
            {
                // Set on the caller's thread before the dispatcher call, whichever panel is then
                // chosen.
                newmainwindow.IsRebootRequired = rebootrequired;
                // Invoke is synchronous, so the caller waits until the panels have been switched
                // at Render priority.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new MethodInvoker(() =>
                {
                    // True selects the plain notification; with hideCloseButton true the progress
                    // indicator replaces the close image, so the user cannot dismiss the balloon.
                    if (setmainpanelvisible == true)
                    {
                        txtMessage.Text = message;
                        NotificationTypeVal = notificationType.ToString();
                        pnlaskforPermission.Visibility = Visibility.Hidden;
                        pnlNotification.Visibility = Visibility.Visible;
                        pnlaskforOkCancel.Visibility = Visibility.Hidden;
                        if (hideCloseButton == false)
                        {
                            imgClose.Visibility = Visibility.Visible;
                            circularBar.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            imgClose.Visibility = Visibility.Hidden;
                            circularBar.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Permission prompt: the message and type parameters are not used here;
                        // rebootrequired alone chooses between the two fixed prompt texts.
                        pnlaskforPermission.Visibility = Visibility.Visible;
                        pnlNotification.Visibility = Visibility.Hidden;
                        pnlaskforOkCancel.Visibility = Visibility.Hidden;
                        imgClose.Visibility = Visibility.Hidden;
                        circularBar.Visibility = Visibility.Hidden;

                        if (rebootrequired == true)
                        {
                            txtPermissionMessage.Text = "System reboot required. Do you want to reboot Now ?";
                        }
                        else
                        {
                            txtPermissionMessage.Text = "Download completed. Do you want to Install updates Now ?";
                        }
                    }
                }));
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        /// <summary>
        /// This method takes input to decide if the notification to be displayed to the user
        /// </summary>
        public void ShowOkCancelNotification(string message, NotificationType notificationType,string commandguid, bool hideCloseButton)
        {
            try
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new MethodInvoker(() =>
                {
                    // The close image is hidden in both branches; hideCloseButton only decides
                    // whether the progress indicator is shown.
                    if (hideCloseButton == false)
                    {
                        imgClose.Visibility = Visibility.Hidden;
                        circularBar.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        imgClose.Visibility = Visibility.Hidden;
                        circularBar.Visibility = Visibility.Visible;
                    }
                    txtOkCancelPermissionMessage.Text = message;
                    NotificationTypeVal = notificationType.ToString();
                    // Kept so OkButton_Click or CancelButton_Click can return it with the answer.
                    commandGuid = commandguid;
                    pnlaskforPermission.Visibility = Visibility.Hidden;
                    pnlNotification.Visibility = Visibility.Hidden;
                    pnlaskforOkCancel.Visibility = Visibility.Visible;
                    ImgIconOkCancelPanel.Visibility = Visibility.Visible;
                }));
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        /// <summary>
        /// Runs without the dispatcher, so it needs the UI thread; the close image and progress
        /// indicator keep whatever visibility they had.
        /// </summary>
        public void CleanAllPanels()
        {
            commandGuid = String.Empty;
            pnlaskforPermission.Visibility = Visibility.Hidden;
            pnlNotification.Visibility = Visibility.Hidden;
            pnlaskforOkCancel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// This method provides mechanism to update UI when the value of NotificationTypeVal changes
        /// </summary>
        private void NotifyPropretyChanged(string property)
        {
            // The event is null while nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        #endregion    

        #region Eventhandlers

        /// <summary>
        /// This method provides functionality to close notification balloon
        /// </summary>
        private void ImgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                parent.CloseNotification();
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        /// <summary>
        /// This method provides functionality to to change opacity of close image when mouse leave the close image
        /// </summary>
        private void ImgClose_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Dims the close image back to half opacity once the pointer leaves it.
                imgClose.Opacity = .5;
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }

        /// <summary>
        /// This method provides functionality to to change opacity of close image when mouse enter the close image
        /// </summary>
        private void ImgClose_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Full opacity while the pointer is over the close image.
                imgClose.Opacity = 1;
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.TopLayerExceptionPolicy);
            }
        }
        
        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the balloon first; if the notify call then throws, the balloon is already
                // gone.
                parent.CloseNotification();
                CommunicationManager.CommunicationManagerInstance.NotifyproceedInstallation(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Postpone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                parent.CloseNotification();
                // Parses the selected reminder value as a double, for example "30" gives 30.0;
                // with no selection, SelectedValue is null and the call throws, and the exception
                // goes to the caller.
                CommunicationManager.CommunicationManagerInstance.NotifywaitingTimeofInstallation(Convert.ToDouble(cmbreminder.SelectedValue.ToString()));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                // Sends the answer before closing, the reverse of Install and Postpone, so if
                // sending throws the balloon stays open.
                CommunicationManager.CommunicationManagerInstance.OkayCancelBalloonNotificationResponse(true, commandGuid);
                parent.CloseNotification();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same order as OK, reporting false with the stored identifier.
                CommunicationManager.CommunicationManagerInstance.OkayCancelBalloonNotificationResponse(false, commandGuid);
                parent.CloseNotification();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
