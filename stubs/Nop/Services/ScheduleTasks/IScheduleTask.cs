// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.IScheduleTask: a task the host's scheduler runs.
namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Interface that should be implemented by each task
/// </summary>
public partial interface IScheduleTask
{
    /// <summary>Executes the task</summary>
    Task ExecuteAsync();
}
