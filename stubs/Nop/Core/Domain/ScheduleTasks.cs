// Stand-in for nopCommerce's Nop.Core.Domain.ScheduleTasks.ScheduleTask: a task the host's scheduler runs.
namespace Nop.Core.Domain.ScheduleTasks;

/// <summary>
/// Represents a schedule task
/// </summary>
public partial class ScheduleTask : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the run period (in seconds)</summary>
    public int Seconds { get; set; }

    /// <summary>Gets or sets the type of the task class (full name, assembly)</summary>
    public string Type { get; set; }

    /// <summary>Gets or sets a value indicating whether the task is enabled</summary>
    public bool Enabled { get; set; }

    /// <summary>Gets or sets a value indicating whether the task stops on an error</summary>
    public bool StopOnError { get; set; }

    /// <summary>Gets or sets the date the task was last enabled</summary>
    public DateTime? LastEnabledUtc { get; set; }

    /// <summary>Gets or sets the date the task last started</summary>
    public DateTime? LastStartUtc { get; set; }

    /// <summary>Gets or sets the date the task last ended</summary>
    public DateTime? LastEndUtc { get; set; }

    /// <summary>Gets or sets the date the task last succeeded</summary>
    public DateTime? LastSuccessUtc { get; set; }
}
