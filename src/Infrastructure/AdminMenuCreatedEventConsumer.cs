/*
 * Adds the Otto entries to the admin menu when it is built, but only if a root menu exists and the
 * current user holds the Otto API permission. It first puts a shortcut to the account list right
 * after the local plugins entry under the plugin search page. It then finds or creates a shared
 * top-level MelveVo node, adds an Otto parent item to it, and fills that parent with five submenu
 * items. CreateMenuItemAsync builds each submenu item from a localized resource key, a URL and a
 * system-name suffix.
 */
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Marketplace.Otto.Infrastructure;

/// <summary>
/// Consumer of the AdminMenuCreatedEvent that adds the Otto menu entries to the admin menu.
/// </summary>
/// <param name="localizationService">Localization service</param>
/// <param name="permissionService">Permission service</param>
public class AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService) :
    IConsumer<AdminMenuCreatedEvent>
{
    /// <summary>
    /// Handle admin menu created event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // With no root menu there is nothing to attach to, so the handler returns before the
        // permission check.
        if (eventMessage.RootMenuItem == null)
            return;

        // Users without this permission get no Otto entries at all, including no MelveVo node.
        if (!await permissionService.AuthorizeAsync(OttoPermissionProvider.ManageApi))
            return;

        var rootMenu = eventMessage.RootMenuItem;

        //plugins
        var pluginsItem = rootMenu.GetItemBySystemName(DefaultMenuItemSystemNames.SearchPluginsPage);
        // If the plugin search page item is missing, only this shortcut is skipped; the MelveVo
        // branch below still runs.
        if (pluginsItem != null)
        {
            var pluginMenuItem = new AdminMenuItem
            {
                Title = await localizationService.GetResourceAsync($"{OttoDefaults.ResourcePrefix}Menu.Title.Marketplace"),
                Url = "Admin/OttoAccount/List",
                Visible = true,
                SystemName = $"{OttoDefaults.SystemName}.Top",
                IconClass = "far fa-dot-circle",
                PermissionNames = [OttoPermissionProvider.ManageApi]
            };

            //insert the new menu item after the 'Local plugins' one
            pluginsItem.InsertAfter(DefaultMenuItemSystemNames.LocalPlugins, pluginMenuItem);
        }

        // MelveVo top-level submenu
        const string melveVoSystemName = "MelveVo";
        // Only direct children of the root are searched, so any handler adding a root-level node
        // named MelveVo shares one node instead of adding a duplicate.
        var melveVoNode = rootMenu.ChildNodes.FirstOrDefault(x => x.SystemName == melveVoSystemName);
        if (melveVoNode == null)
        {
            melveVoNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = melveVoSystemName,
                Title = melveVoSystemName,
                IconClass = "fa fa-border-all",
            };
            rootMenu.ChildNodes.Add(melveVoNode);
        }

        // This parent has no Url, so it only groups the submenu items added below.
        var pluginParentMenuItem = new AdminMenuItem
        {
            Title = await localizationService.GetResourceAsync($"{OttoDefaults.ResourcePrefix}Menu.Title.Marketplace"),
            Visible = true,
            SystemName = OttoDefaults.SystemName,
            IconClass = "far fa-dot-circle",
        };
        melveVoNode.ChildNodes.Add(pluginParentMenuItem);
        // The children are sorted by title after the add, so siblings stay alphabetical whichever
        // handler ran first; the list is replaced by a new sorted list rather than sorted in
        // place.
        melveVoNode.ChildNodes = melveVoNode.ChildNodes.OrderBy(p => p.Title).ToList();

        // Sub-menus
        pluginParentMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Menu.Accounts", "Admin/OttoAccount/List", "Otto.Accounts"));
        pluginParentMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Menu.Configuration", "Admin/OttoMarketplace/Configure", "Otto.Configuration"));
        pluginParentMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Menu.Account", "Admin/OttoAccount/Create", "Otto.Account"));
        pluginParentMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Menu.Mappings", "Admin/OttoCategoryMap/List", "Otto.Mappings"));
        pluginParentMenuItem.ChildNodes.Add(await CreateMenuItemAsync("Menu.Logs", "Admin/OttoLog/List", "Otto.Logs"));
    }

    /// <summary>
    /// Create an Otto admin menu item with the standard Font Awesome label icon.
    /// </summary>
    private async Task<AdminMenuItem> CreateMenuItemAsync(string resourceName, string url, string systemName) => new()
    {
        Title = await localizationService.GetResourceAsync($"{OttoDefaults.ResourcePrefix}{resourceName}"),
        Url = url,
        Visible = true,
        SystemName = OttoDefaults.SystemName + "." + systemName,
        IconClass = "fas fa-tag"
    };
}
