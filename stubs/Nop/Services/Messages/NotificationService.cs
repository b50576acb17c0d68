// Stand-in for nopCommerce's Nop.Services.Messages.NotificationService: keeps the notifications in the
// request's TempData under "NopNotifications" (a JSON list of NotifyData) for the host's admin layout.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;

namespace Nop.Services.Messages;

/// <summary>
/// Notification service
/// </summary>
public partial class NotificationService : INotificationService
{
    #region Constants

    /// <summary>
    /// TempData key holding the JSON list of notifications
    /// </summary>
    public const string TempDataKey = "NopNotifications";

    #endregion

    #region Fields

    protected readonly IHttpContextAccessor _httpContextAccessor;
    protected readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    #endregion

    #region Ctor

    public NotificationService(IHttpContextAccessor httpContextAccessor,
        ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Appends a notification to the list kept in TempData
    /// </summary>
    /// <param name="type">Notification type</param>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether the message is HTML-encoded when shown</param>
    protected virtual void PrepareTempData(NotifyType type, string message, bool encode = true)
    {
        var context = _httpContextAccessor.HttpContext
            ?? throw new InvalidOperationException("Notifications need an HTTP request");
        var tempData = _tempDataDictionaryFactory.GetTempData(context);

        var messages = tempData.TryGetValue(TempDataKey, out var stored) && stored is string json
            ? JsonConvert.DeserializeObject<List<NotifyData>>(json) ?? new List<NotifyData>()
            : new List<NotifyData>();

        messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });

        tempData[TempDataKey] = JsonConvert.SerializeObject(messages);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds a success notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether the message is HTML-encoded when shown</param>
    public virtual void SuccessNotification(string message, bool encode = true)
    {
        PrepareTempData(NotifyType.Success, message, encode);
    }

    /// <summary>
    /// Adds a warning notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether the message is HTML-encoded when shown</param>
    public virtual void WarningNotification(string message, bool encode = true)
    {
        PrepareTempData(NotifyType.Warning, message, encode);
    }

    /// <summary>
    /// Adds an error notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether the message is HTML-encoded when shown</param>
    public virtual void ErrorNotification(string message, bool encode = true)
    {
        PrepareTempData(NotifyType.Error, message, encode);
    }

    #endregion
}
