// Stand-in for nopCommerce's Nop.Services.Logging.DefaultLogger: writes records to the Log table.
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

/// <summary>
/// Default logger
/// </summary>
public partial class DefaultLogger : ILogger
{
    #region Fields

    protected readonly IRepository<Log> _logRepository;

    #endregion

    #region Ctor

    public DefaultLogger(IRepository<Log> logRepository)
    {
        _logRepository = logRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Inserts a log record
    /// </summary>
    /// <param name="logLevel">Log level</param>
    /// <param name="shortMessage">Short message</param>
    /// <param name="fullMessage">Full message</param>
    protected virtual async Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "")
    {
        await _logRepository.InsertAsync(new Log
        {
            LogLevel = logLevel,
            ShortMessage = shortMessage,
            FullMessage = fullMessage ?? string.Empty,
            CreatedOnUtc = DateTime.UtcNow
        }, false);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes an error record; the full message is the exception's text with its stack trace
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="exception">Exception</param>
    public virtual async Task ErrorAsync(string message, Exception exception = null)
    {
        await InsertLogAsync(LogLevel.Error, message, exception?.ToString() ?? string.Empty);
    }

    #endregion
}
