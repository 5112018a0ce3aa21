/*
 * Implements dialog notifications with WPF message boxes. Show converts the DialogButton and
 * DialogIcon values to their MessageBox equivalents, shows a box owned by the application's active
 * window, and maps the clicked result back to a DialogResponse. Values without a matching case
 * fall back to OK buttons, no icon and a None response.
 */
using System.Windows;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.Notifications;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.Notifications
{
    public class MessageBoxNotification : IDialogNotification
    {
        public MessageBoxNotification() { }

        private static MessageBoxButton Convert(DialogButton buttons)
        {
            // Any DialogButton value not listed below keeps this OK default.
            MessageBoxButton result = MessageBoxButton.OK;

            switch (buttons)
            {
                case DialogButton.Ok:
                    result = MessageBoxButton.OK;
                    break;
                case DialogButton.OkCancel:
                    result = MessageBoxButton.OKCancel;
                    break;
                case DialogButton.YesNo:
                    result = MessageBoxButton.YesNo;
                    break;
                case DialogButton.YesNoCancel:
                    result = MessageBoxButton.YesNoCancel;
                    break;
            }

            return result;
        }

        private static MessageBoxImage Convert(DialogIcon icon)
        {
            MessageBoxImage result = MessageBoxImage.None;

            switch (icon)
            {
                // Several icons collapse into one: Hand, Stop and Error all show the error image,
                // Exclamation shows the warning image, and Information maps to Asterisk, which WPF
                // treats as the same image.
                case DialogIcon.Asterisk:
                    result = MessageBoxImage.Asterisk;
                    break;
                case DialogIcon.Error:
                    result = MessageBoxImage.Error;
                    break;
                case DialogIcon.Exclamation:
                    result = MessageBoxImage.Warning;
                    break;
                case DialogIcon.Hand:
                    result = MessageBoxImage.Error;
                    break;
                case DialogIcon.Information:
                    result = MessageBoxImage.Asterisk;
                    break;
                case DialogIcon.None:
                    result = MessageBoxImage.None;
                    break;
                case DialogIcon.Question:
                    result = MessageBoxImage.Question;
                    break;
                case DialogIcon.Stop:
                    result = MessageBoxImage.Error;
                    break;
                case DialogIcon.Warning:
                    result = MessageBoxImage.Warning;
                    break;
            }

            return result;
        }

        #region IDialogNotification Members

        public DialogResponse Show(string caption, string message, DialogButton buttons, DialogIcon icon)
        {
            // ActiveWindow is an extension on the application that supplies the owner, so the box
            // is modal to that window.
            MessageBoxResult response = MessageBox.Show(System.Windows.Application.Current.ActiveWindow(), message, caption, Convert(buttons), Convert(icon));

            // Any result without a case below stays None.
            DialogResponse result = DialogResponse.None;
            switch (response)
            {
                case MessageBoxResult.Cancel:
                    result = DialogResponse.Cancel;
                    break;
                case MessageBoxResult.No:
                    result = DialogResponse.No;
                    break;
                case MessageBoxResult.None:
                    result = DialogResponse.None;
                    break;
                case MessageBoxResult.OK:
                    result = DialogResponse.Ok;
                    break;
                case MessageBoxResult.Yes:
                    result = DialogResponse.Yes;
                    break;
            }

            return result;
        }

        #endregion
    }
}
