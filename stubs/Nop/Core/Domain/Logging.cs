// Stand-in for nopCommerce's Nop.Core.Domain.Logging: the Log entity and LogLevel the stand-in ILogger writes.
namespace Nop.Core.Domain.Logging;

/// <summary>
/// Represents a log record
/// </summary>
public partial class Log : BaseEntity
{
    /// <summary>Gets or sets the log level identifier</summary>
    public int LogLevelId { get; set; }

    /// <summary>Gets or sets the short message</summary>
    public string ShortMessage { get; set; }

    /// <summary>Gets or sets the full message</summary>
    public string FullMessage { get; set; }

    /// <summary>Gets or sets the customer identifier</summary>
    public int? CustomerId { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>Gets or sets the log level</summary>
    public LogLevel LogLevel
    {
        get => (LogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
}

/// <summary>
/// Represents a log level
/// </summary>
public enum LogLevel
{
    /// <summary>Debug</summary>
    Debug = 10,

    /// <summary>Information</summary>
    Information = 20,

    /// <summary>Warning</summary>
    Warning = 30,

    /// <summary>Error</summary>
    Error = 40
}
