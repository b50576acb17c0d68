/*
 * Runs as a scheduled task that calls OttoManager.UploadProductsAsync, but only after confirming
 * that the plugin registered under OttoDefaults.SystemName is installed. An exception thrown by
 * the upload is logged, with the system name before its message, and not rethrown, so ExecuteAsync
 * returns normally.
 */
using System;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Logging;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public class UploadProductsTask : IScheduleTask
    {
        protected readonly ILogger _logger;
        protected readonly IPluginService _pluginService;
        protected readonly OttoManager _ottoManager;

        public UploadProductsTask(
            ILogger logger,
              IPluginService pluginService,
            OttoManager ottoManager)
        {
            _logger = logger;
            _pluginService = pluginService;
            _ottoManager = ottoManager;
        }

        public async Task ExecuteAsync()
        {
            var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>
                (OttoDefaults.SystemName, LoadPluginsMode.InstalledOnly);
            // A null descriptor gives null != true, which is true, so the task returns without
            // uploading when the plugin cannot be found.
            if (pluginDescriptor?.Installed != true)
                return;
            try
            {
                await _ottoManager.UploadProductsAsync();
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync(OttoDefaults.SystemName + " - " + exception.Message, exception);
            }
        }
    }
}
