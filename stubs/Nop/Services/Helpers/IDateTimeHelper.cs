// Stand-in for nopCommerce's Nop.Services.Helpers.IDateTimeHelper: conversions between UTC and the
// user's time zone (the stand-in's user is in the machine's local time zone).
namespace Nop.Services.Helpers;

/// <summary>
/// Represents a datetime helper
/// </summary>
public partial interface IDateTimeHelper
{
    /// <summary>Gets the current user's time zone</summary>
    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();

    /// <summary>Converts the date and time from the source time zone to UTC</summary>
    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);

    /// <summary>Converts the date and time of the given kind to the current user's time</summary>
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
}
