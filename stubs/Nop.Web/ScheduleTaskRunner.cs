// Stand-in for nopCommerce's task scheduler: runs the due schedule tasks on their interval, resolving
// each task class from ScheduleTask.Type, and runs a single task on demand ("run now").
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.ScheduleTasks;

namespace Nop.Web;

/// <summary>
/// Background runner of the schedule tasks
/// </summary>
public class ScheduleTaskRunner(IServiceScopeFactory scopeFactory, IConfiguration configuration) : BackgroundService
{
    /// <summary>
    /// Polls the task table and runs the due tasks
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var interval = TimeSpan.FromSeconds(configuration.GetValue("Tasks:PollSeconds", 30));

        while (!stoppingToken.IsCancellationRequested)
        {
            using (var scope = scopeFactory.CreateScope())
            {
                var now = DateTime.UtcNow;
                var tasks = await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync();

                foreach (var task in tasks.Where(task => task.Enabled && (task.LastStartUtc ?? DateTime.MinValue).AddSeconds(task.Seconds) <= now))
                    await RunAsync(scope.ServiceProvider, task);
            }

            await Task.Delay(interval, stoppingToken);
        }
    }

    /// <summary>
    /// Runs one task and records its start, end and success
    /// </summary>
    /// <returns>The error message, or null on success</returns>
    public static async Task<string> RunAsync(IServiceProvider services, ScheduleTask task)
    {
        var taskService = services.GetRequiredService<IScheduleTaskService>();
        var type = AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => assembly.GetType(task.Type, false))
            .FirstOrDefault(found => found != null);

        task.LastStartUtc = DateTime.UtcNow;
        string error = null;
        EngineContext.AmbientScope = services;
        try
        {
            if (type == null)
                throw new InvalidOperationException($"Task type {task.Type} is not found");

            await ((IScheduleTask)services.GetRequiredService(type)).ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
        }
        catch (Exception exception)
        {
            error = exception.Message;
            if (task.StopOnError)
                task.Enabled = false;
        }
        finally
        {
            EngineContext.AmbientScope = null;
        }

        task.LastEndUtc = DateTime.UtcNow;
        await taskService.UpdateTaskAsync(task);

        return error;
    }
}
