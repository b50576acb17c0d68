// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.ScheduleTaskService: reads and writes the
// ScheduleTask table.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Task service
/// </summary>
public partial class ScheduleTaskService : IScheduleTaskService
{
    #region Fields

    protected readonly IRepository<ScheduleTask> _taskRepository;

    #endregion

    #region Ctor

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all tasks ordered by interval
    /// </summary>
    /// <param name="showHidden">Whether to include disabled tasks</param>
    public virtual async Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false)
    {
        return await _taskRepository.GetAllAsync(query =>
        {
            if (!showHidden)
                query = query.Where(task => task.Enabled);

            return query.OrderBy(task => task.Seconds).ThenBy(task => task.Id);
        });
    }

    /// <summary>
    /// Gets the task of the type name (case-insensitive), or null
    /// </summary>
    /// <param name="type">Task type name</param>
    public virtual async Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return null;

        var typeName = type.Trim().ToLowerInvariant();

        return (await _taskRepository.GetAllAsync(query => query
                .Where(task => task.Type.ToLower() == typeName)
                .OrderByDescending(task => task.Id)))
            .FirstOrDefault();
    }

    /// <summary>
    /// Inserts the task
    /// </summary>
    /// <param name="task">Task</param>
    public virtual async Task InsertTaskAsync(ScheduleTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        if (task.Enabled && !task.LastEnabledUtc.HasValue)
            task.LastEnabledUtc = DateTime.UtcNow;

        await _taskRepository.InsertAsync(task, false);
    }

    /// <summary>
    /// Updates the task
    /// </summary>
    /// <param name="task">Task</param>
    public virtual async Task UpdateTaskAsync(ScheduleTask task)
    {
        await _taskRepository.UpdateAsync(task, false);
    }

    /// <summary>
    /// Deletes the task
    /// </summary>
    /// <param name="task">Task</param>
    public virtual async Task DeleteTaskAsync(ScheduleTask task)
    {
        await _taskRepository.DeleteAsync(task, false);
    }

    #endregion
}
