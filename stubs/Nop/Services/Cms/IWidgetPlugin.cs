// Stand-in for nopCommerce's Nop.Services.Cms.IWidgetPlugin: a plug-in that renders view components in
// widget zones.
using Nop.Services.Plugins;

namespace Nop.Services.Cms;

/// <summary>
/// Provides an interface for creating widgets
/// </summary>
public partial interface IWidgetPlugin : IPlugin
{
    /// <summary>Gets a value indicating whether to hide this plugin on the widget list page in the admin area</summary>
    bool HideInWidgetList { get; }

    /// <summary>Gets the widget zones the plugin renders in</summary>
    Task<IList<string>> GetWidgetZonesAsync();

    /// <summary>Gets the type of the view component rendering the widget in the zone</summary>
    Type GetWidgetViewComponent(string widgetZone);
}
