// Stand-in for nopCommerce's Nop.Services.Messages.NotifyType and NotifyData: one notification as kept
// in TempData for the admin layout.
namespace Nop.Services.Messages;

/// <summary>
/// Notification type
/// </summary>
public enum NotifyType
{
    /// <summary>Success</summary>
    Success,

    /// <summary>Error</summary>
    Error,

    /// <summary>Warning</summary>
    Warning
}

/// <summary>
/// One notification
/// </summary>
public partial class NotifyData
{
    /// <summary>Gets or sets the notification type</summary>
    public NotifyType Type { get; set; }

    /// <summary>Gets or sets the message</summary>
    public string Message { get; set; }

    /// <summary>Gets or sets a value indicating whether the message is HTML-encoded when shown</summary>
    public bool Encode { get; set; } = true;
}
