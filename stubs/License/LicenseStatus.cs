// Stand-in for the licence component's LicenseStatus; the licence stand-in always refuses and only ever reports Expired.
namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Represents the state of the plugin's licence
/// </summary>
public enum LicenseStatus
{
    /// <summary>A valid licence</summary>
    Valid = 10,

    /// <summary>A running trial period</summary>
    Trial = 20,

    /// <summary>The trial period is over</summary>
    TrialExpired = 30,

    /// <summary>No valid licence</summary>
    Expired = 40
}
