// Stand-in for nopCommerce's Nop.Core.Domain.Cms.WidgetSettings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Cms;

/// <summary>
/// Widget settings
/// </summary>
public partial class WidgetSettings : ISettings
{
    /// <summary>Gets or sets the system names of the active widgets</summary>
    public List<string> ActiveWidgetSystemNames { get; set; } = new();
}
