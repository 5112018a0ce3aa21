namespace Obratia.Outrun.Utilities.Notifications
{
    public enum DialogButton
    {
        Ok,
        OK = Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum DialogIcon
    {
        None,
        Asterisk,
        Error,
        Exclamation,
        Hand,
        Information,
        Question,
        Stop,
        Warning
    }

    public enum DialogResponse
    {
        None,
        Ok,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// Asks the user something; the GUI registers its message box as the implementation.
    /// </summary>
    public interface IDialogNotification
    {
        DialogResponse Show(string caption, string message, DialogButton buttons, DialogIcon icon);
    }
}
