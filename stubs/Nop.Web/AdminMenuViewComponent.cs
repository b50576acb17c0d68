// Stand-in for nopCommerce's admin menu: builds the host's menu (catalog, sales, configuration, system), lets the consumers of
// AdminMenuCreatedEvent add their items and renders the visible ones.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Web;

/// <summary>
/// The admin menu
/// </summary>
public class AdminMenuViewComponent(IEventPublisher eventPublisher) : ViewComponent
{
    /// <summary>Builds and renders the menu</summary>
    public async Task<IViewComponentResult> InvokeAsync()
    {
        // The menu tree is fixed here, with a few nodes that are all visible and no permission
        // check; nopCommerce builds a far larger menu and hides the items the admin has no
        // permission for.
        var root = new AdminMenuItem { SystemName = "Home", Title = "Admin", Visible = true };
        root.ChildNodes.Add(new AdminMenuItem { SystemName = "Dashboard", Title = "Dashboard", Url = "Admin", Visible = true });
        root.ChildNodes.Add(new AdminMenuItem
        {
            SystemName = "Catalog", Title = "Catalog", Visible = true,
            ChildNodes =
            [
                new AdminMenuItem { SystemName = "Products", Title = "Products", Url = "Admin/Product/List", Visible = true },
                new AdminMenuItem { SystemName = "Categories", Title = "Categories", Url = "Admin/Category/List", Visible = true }
            ]
        });
        root.ChildNodes.Add(new AdminMenuItem
        {
            SystemName = "Sales", Title = "Sales", Visible = true,
            ChildNodes = [new AdminMenuItem { SystemName = "Orders", Title = "Orders", Url = "Admin/Order/List", Visible = true }]
        });
        root.ChildNodes.Add(new AdminMenuItem
        {
            SystemName = "Configuration", Title = "Configuration", Visible = true,
            ChildNodes =
            [
                new AdminMenuItem
                {
                    SystemName = DefaultMenuItemSystemNames.SearchPluginsPage, Title = "Plugins", Visible = true,
                    ChildNodes = [new AdminMenuItem { SystemName = DefaultMenuItemSystemNames.LocalPlugins, Title = "Local plugins", Url = "Admin", Visible = true }]
                }
            ]
        });
        root.ChildNodes.Add(new AdminMenuItem
        {
            SystemName = "System", Title = "System", Visible = true,
            ChildNodes =
            [
                new AdminMenuItem { SystemName = "Warnings", Title = "Warnings", Url = "Admin/System/Warnings", Visible = true },
                new AdminMenuItem { SystemName = "Schedule tasks", Title = "Schedule tasks", Url = "Admin/System/Tasks", Visible = true }
            ]
        });

        await eventPublisher.PublishAsync(new AdminMenuCreatedEvent(root));

        return View("~/Areas/Admin/Views/Shared/Menu.cshtml", root);
    }
}
