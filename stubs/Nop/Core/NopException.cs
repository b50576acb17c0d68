// Stand-in for nopCommerce's Nop.Core.NopException: the exception the plug-in throws for business errors.
namespace Nop.Core;

/// <summary>
/// Represents errors that occur during application execution
/// </summary>
public partial class NopException : Exception
{
    /// <summary>Initializes a new instance of the exception</summary>
    public NopException()
    {
    }

    /// <summary>Initializes a new instance of the exception with an error message</summary>
    /// <param name="message">The message that describes the error</param>
    public NopException(string message) : base(message)
    {
    }

    /// <summary>Initializes a new instance of the exception with an error message and the inner exception</summary>
    /// <param name="message">The message that describes the error</param>
    /// <param name="innerException">The exception that is the cause of the current exception</param>
    public NopException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
