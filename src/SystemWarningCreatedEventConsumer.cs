/*
 * Adds an entry to the admin system warnings when the injected plugin returns a non-empty message,
 * and adds nothing otherwise.
 */
using MelveVo.Plugin.Marketplace.Otto;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Routing;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto;

public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly TestDataPlugin _plugin;

    public SystemWarningCreatedEventConsumer(TestDataPlugin vsn)
    {
        _plugin = vsn;
    }

    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var licenceMessage = await _plugin.GetMessageAboutLicenceAsync();
        if (string.IsNullOrEmpty(licenceMessage))
            return;

        // The plugin's system name is put in front of the message. With DontEncode set, the text
        // is shown without HTML encoding.
        eventMessage.SystemWarnings.Add(new()
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = PluginLog.SystemName + " : " + licenceMessage,
            DontEncode = true
        });
    }
}
