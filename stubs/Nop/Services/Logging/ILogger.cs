// Stand-in for nopCommerce's Nop.Services.Logging.ILogger: the shop's system log.
namespace Nop.Services.Logging;

/// <summary>
/// Logger interface
/// </summary>
public partial interface ILogger
{
    /// <summary>Writes an error record with the exception's details</summary>
    Task ErrorAsync(string message, Exception exception = null);
}
