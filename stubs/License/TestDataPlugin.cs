// Stand-in for the licence component's TestDataPlugin (the plugin's licence service): it always
// refuses. No serial is accepted, no trial is granted or renewed, the status is always Expired.
using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Represents the plugin's licence service; this stand-in refuses every licence
/// </summary>
public class TestDataPlugin
{
    #region Fields

    protected const string RefusedMessage =
        "The licence of this plugin is refused: this build has no licence component, so no serial number or trial is accepted.";

    protected readonly IHttpContextAccessor _httpContextAccessor;
    protected readonly List<string> _errors = new();
    protected readonly List<string> _debug = new();

    #endregion

    #region Ctor

    public TestDataPlugin(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Records a refusal as an error and a debug line
    /// </summary>
    /// <param name="action">What was refused</param>
    protected virtual void Refuse(string action)
    {
        var error = $"{action}: {RefusedMessage}";
        _errors.Add(error);
        _debug.Add($"{DateTime.UtcNow:O} {error}");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the message about the licence shown to the admin
    /// </summary>
    /// <returns>The message (never empty: the licence is always refused)</returns>
    public virtual Task<string> GetMessageAboutLicenceAsync()
    {
        return Task.FromResult(RefusedMessage);
    }

    /// <summary>
    /// Gets the licence status
    /// </summary>
    /// <returns>Always <see cref="LicenseStatus.Expired"/></returns>
    public virtual Task<LicenseStatus> GetLicenseStatusAsync()
    {
        return Task.FromResult(LicenseStatus.Expired);
    }

    /// <summary>
    /// Gets the URL of the store the licence would be registered for (the current request's base URL)
    /// </summary>
    /// <returns>The URL, or an empty string outside a request</returns>
    public virtual Task<string> GetStoreUrlAsync()
    {
        var request = _httpContextAccessor.HttpContext?.Request;
        if (request is null || !request.Host.HasValue)
            return Task.FromResult(string.Empty);

        return Task.FromResult($"{request.Scheme}://{request.Host.Value}{request.PathBase.Value}/");
    }

    /// <summary>
    /// Gets the end of the trial period
    /// </summary>
    /// <returns>An empty string: no trial is granted</returns>
    public virtual string GetTrialPeriodEnd()
    {
        return string.Empty;
    }

    /// <summary>
    /// Registers the saved serial number again
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the serial is refused</returns>
    public virtual Task RefreshRegisterAsync()
    {
        Refuse("Registering the serial number");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Renews the trial period
    /// </summary>
    /// <returns>Always <c>false</c>; the refusal is recorded in the errors</returns>
    public virtual Task<bool> RenewTrialPeriodAsync()
    {
        Refuse("Renewing the trial period");

        return Task.FromResult(false);
    }

    /// <summary>
    /// Gets the debug text of the calls made on this instance
    /// </summary>
    /// <returns>The debug text</returns>
    public virtual string GetDebug()
    {
        return $"Licence stand-in: status {LicenseStatus.Expired}." +
            (_debug.Any() ? Environment.NewLine + string.Join(Environment.NewLine, _debug) : string.Empty);
    }

    /// <summary>
    /// Gets a value indicating whether errors were recorded
    /// </summary>
    /// <returns><c>true</c> when there are errors</returns>
    public virtual bool HasErrors()
    {
        return _errors.Any();
    }

    /// <summary>
    /// Gets the recorded errors
    /// </summary>
    /// <returns>The errors</returns>
    public virtual IList<string> GetErrors()
    {
        return _errors.ToList();
    }

    #endregion
}
