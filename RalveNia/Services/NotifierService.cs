using ToastNotifications;
using ToastNotifications.Messages;

namespace RalveNia.Services;
public class NotifierService {
    private readonly Notifier notifier;
    public NotifierService(Notifier notifier) { 
        this.notifier = notifier;
    }

    /// <summary>
    /// Shows the success.
    /// </summary>
    /// <param name="message">The message.</param>
    public void ShowSuccess(string message) {
        notifier.ShowSuccess(message);
    }

    /// <summary>
    /// Shows the warning.
    /// </summary>
    /// <param name="message">The message.</param>
    public void ShowWarning(string message) {
        notifier.ShowWarning(message);
    }

    /// <summary>
    /// Shows the error.
    /// </summary>
    /// <param name="message">The message.</param>
    public void ShowError(string message) {
        notifier.ShowError(message);
    }

    /// <summary>
    /// Shows the information.
    /// </summary>
    /// <param name="message">The message.</param>
    public void ShowInformation(string message) {
        notifier.ShowInformation(message);
    }
}
