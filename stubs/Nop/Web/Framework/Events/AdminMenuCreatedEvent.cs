// Stand-in for nopCommerce's Nop.Web.Framework.Events.AdminMenuCreatedEvent: published by the host after it builds the
// admin menu, so that plug-ins can add their items.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Events;

/// <summary>
/// Represents the event published when the admin menu is created
/// </summary>
public partial class AdminMenuCreatedEvent
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="rootMenuItem">Root item of the admin menu</param>
    public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        RootMenuItem = rootMenuItem;
    }

    /// <summary>Gets the root item of the admin menu</summary>
    public AdminMenuItem RootMenuItem { get; }
}
