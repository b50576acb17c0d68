// Stand-in for nopCommerce's Nop.Services.Messages.INotificationService: notifications shown to the
// admin on the next page.
namespace Nop.Services.Messages;

/// <summary>
/// Notification service interface
/// </summary>
public partial interface INotificationService
{
    /// <summary>Adds a success notification</summary>
    void SuccessNotification(string message, bool encode = true);

    /// <summary>Adds a warning notification</summary>
    void WarningNotification(string message, bool encode = true);

    /// <summary>Adds an error notification</summary>
    void ErrorNotification(string message, bool encode = true);
}
