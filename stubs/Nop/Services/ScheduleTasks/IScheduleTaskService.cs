// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.IScheduleTaskService: the ScheduleTask table as
// the plug-in (install, settings page) and the host's scheduler use it.
using Nop.Core.Domain.ScheduleTasks;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Task service interface
/// </summary>
public partial interface IScheduleTaskService
{
    /// <summary>Gets all tasks (enabled only unless showHidden)</summary>
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);

    /// <summary>Gets the task of the type name, or null</summary>
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    /// <summary>Inserts the task</summary>
    Task InsertTaskAsync(ScheduleTask task);

    /// <summary>Updates the task</summary>
    Task UpdateTaskAsync(ScheduleTask task);

    /// <summary>Deletes the task</summary>
    Task DeleteTaskAsync(ScheduleTask task);
}
