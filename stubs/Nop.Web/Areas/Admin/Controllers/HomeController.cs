// Stand-in for nopCommerce's admin home and plug-in list: shows the plug-in, its configuration link,
// and installs or uninstalls it.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Controllers;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Admin home with the plug-in list
/// </summary>
public class HomeController(PluginDescriptor descriptor, IServiceProvider services) : BaseAdminController
{
    /// <summary>Shows the plug-in list</summary>
    public async Task<IActionResult> Index()
    {
        var plugin = services.GetRequiredService<IPlugin>();
        ViewBag.ConfigurationUrl = descriptor.Installed ? plugin.GetConfigurationPageUrl() : null;

        return View(descriptor);
    }

    /// <summary>Installs the plug-in</summary>
    [HttpPost]
    public async Task<IActionResult> Install()
    {
        if (!descriptor.Installed)
            await HostInstaller.InstallAsync(services);

        return RedirectToAction(nameof(Index));
    }

    /// <summary>Uninstalls the plug-in</summary>
    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (descriptor.Installed)
            await HostInstaller.UninstallAsync(services);

        return RedirectToAction(nameof(Index));
    }
}
