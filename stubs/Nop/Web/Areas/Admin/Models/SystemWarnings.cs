// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Models.Common system warnings: the event the host publishes when it builds
// the system-warnings page, and the warning model plug-ins add to it.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Represents the event published when the system warnings are created
/// </summary>
public partial class SystemWarningCreatedEvent
{
    /// <summary>Gets the warnings; consumers add theirs</summary>
    public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
}

/// <summary>
/// Represents a system warning
/// </summary>
public partial record SystemWarningModel : BaseNopModel
{
    /// <summary>Gets or sets the level</summary>
    public SystemWarningLevel Level { get; set; }

    /// <summary>Gets or sets the text</summary>
    public string Text { get; set; }

    /// <summary>Gets or sets a value indicating whether the text is HTML shown as is</summary>
    public bool DontEncode { get; set; }
}

/// <summary>
/// Represents the level of a system warning
/// </summary>
public enum SystemWarningLevel
{
    /// <summary>Check passed</summary>
    Pass,

    /// <summary>Recommendation</summary>
    Recommendation,

    /// <summary>Licence (copyright removal key) notice</summary>
    CopyrightRemovalKey,

    /// <summary>Warning</summary>
    Warning,

    /// <summary>Check failed</summary>
    Fail
}
