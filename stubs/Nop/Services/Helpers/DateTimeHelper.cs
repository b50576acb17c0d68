// Stand-in for nopCommerce's Nop.Services.Helpers.DateTimeHelper: the user's time zone is the
// machine's local time zone (one admin, no per-customer time zone).
namespace Nop.Services.Helpers;

/// <summary>
/// Represents a datetime helper
/// </summary>
public partial class DateTimeHelper : IDateTimeHelper
{
    /// <summary>
    /// Gets the current user's time zone: the machine's local time zone
    /// </summary>
    public virtual Task<TimeZoneInfo> GetCurrentTimeZoneAsync()
    {
        return Task.FromResult(TimeZoneInfo.Local);
    }

    /// <summary>
    /// Converts the date and time from the source time zone to UTC
    /// </summary>
    /// <param name="dt">Date and time (its kind is ignored)</param>
    /// <param name="sourceTimeZone">Time zone of the value</param>
    public virtual DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
    {
        if (sourceTimeZone.IsInvalidTime(dt))
            return dt;

        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
    }

    /// <summary>
    /// Converts the date and time of the given kind to the current user's time
    /// </summary>
    /// <param name="dt">Date and time</param>
    /// <param name="sourceDateTimeKind">Kind of the value (Utc, Local)</param>
    public virtual async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
        var userTimeZone = await GetCurrentTimeZoneAsync();

        return TimeZoneInfo.ConvertTime(dt, userTimeZone);
    }
}
