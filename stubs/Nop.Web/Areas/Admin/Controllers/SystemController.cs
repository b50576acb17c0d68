// Stand-in for nopCommerce's system pages: the system warnings (SystemWarningCreatedEvent) and the
// schedule tasks with "run now".
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Common;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// System warnings and schedule tasks
/// </summary>
public class SystemController(IEventPublisher eventPublisher, IScheduleTaskService scheduleTaskService,
    INotificationService notificationService, IServiceProvider services) : BaseAdminController
{
    /// <summary>Shows the system warnings the consumers add</summary>
    public async Task<IActionResult> Warnings()
    {
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);

        return View(warnings.SystemWarnings);
    }

    /// <summary>Shows the schedule tasks</summary>
    public async Task<IActionResult> Tasks()
        => View(await scheduleTaskService.GetAllTasksAsync(true));

    /// <summary>Runs a task now</summary>
    [HttpPost]
    public async Task<IActionResult> RunTask(int id)
    {
        var task = (await scheduleTaskService.GetAllTasksAsync(true)).FirstOrDefault(task => task.Id == id);
        if (task != null)
        {
            var error = await ScheduleTaskRunner.RunAsync(services, task);
            if (error == null)
                notificationService.SuccessNotification($"{task.Name} has run.");
            else
                notificationService.ErrorNotification($"{task.Name}: {error}");
        }

        return RedirectToAction(nameof(Tasks));
    }
}
