/*
 * The plugin's debug log: a text file under the application's App_Data folder. Writes are
 * serialized across all instances, as every scope gets its own logger.
 */
using System.Globalization;
using System.Text;

namespace MelveVo.Plugin.Marketplace.Otto.Logger;

/// <summary>
/// Represents a file logger for debug messages
/// </summary>
public class FNSLogger
{
    #region Fields

    protected static readonly SemaphoreSlim _fileLock = new(1, 1);

    protected readonly bool _enabled;

    #endregion

    #region Ctor

    /// <summary>
    /// Creates the logger
    /// </summary>
    /// <param name="enabled">Whether messages are written</param>
    public FNSLogger(bool enabled)
    {
        _enabled = enabled;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the full path of the log file
    /// </summary>
    /// <returns>The path</returns>
    protected virtual string GetFilePath()
    {
        return Path.Combine(AppContext.BaseDirectory, "App_Data", "Logs", GetFileName());
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the file name of the log file
    /// </summary>
    /// <returns>The file name</returns>
    public virtual string GetFileName()
    {
        return $"{OttoDefaults.SystemName}.log";
    }

    /// <summary>
    /// Appends a message with its UTC time to the log file
    /// </summary>
    /// <param name="message">Message</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task LogMessageAsync(string message)
    {
        if (!_enabled)
            return;

        var path = GetFilePath();
        var line = $"{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {message}{Environment.NewLine}";

        await _fileLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.AppendAllTextAsync(path, line, Encoding.UTF8);
        }
        catch (IOException)
        {
            //logging never breaks the caller
        }
        catch (UnauthorizedAccessException)
        {
            //logging never breaks the caller
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <summary>
    /// Empties the log file
    /// </summary>
    /// <returns>The error message, or <c>null</c> on success</returns>
    public virtual async Task<string> ClearLogFileAsync()
    {
        var path = GetFilePath();

        await _fileLock.WaitAsync();
        try
        {
            if (File.Exists(path))
                await File.WriteAllTextAsync(path, string.Empty);

            return null;
        }
        catch (Exception exception)
        {
            return exception.Message;
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <summary>
    /// Reads the log file
    /// </summary>
    /// <returns>The content (<c>null</c> when there is no log file or it cannot be read) and the error message</returns>
    public virtual async Task<(byte[] content, string error)> ReadAllBytesAsync()
    {
        var path = GetFilePath();

        await _fileLock.WaitAsync();
        try
        {
            if (!File.Exists(path))
                return (null, null);

            return (await File.ReadAllBytesAsync(path), null);
        }
        catch (Exception exception)
        {
            return (null, exception.Message);
        }
        finally
        {
            _fileLock.Release();
        }
    }

    #endregion
}
