using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents an OTTO synchronization log record.
/// </summary>
public class OttoLog : BaseEntity
{
    /// <summary>
    /// Gets or sets the related OTTO account identifier.
    /// </summary>
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the store identifier the OTTO configuration belongs to.
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the log type.
    /// </summary>
    public int LogTypeId { get; set; }

    /// <summary>
    /// Gets or sets the log level.
    /// </summary>
    public int LogLevelId { get; set; }

    /// <summary>
    /// Gets or sets the related order identifier.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// Gets or sets the related product identifier.
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Gets or sets the related SKU.
    /// </summary>
    public string Sku { get; set; }

    /// <summary>
    /// Gets or sets the log message.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets additional details.
    /// </summary>
    public string Details { get; set; }

    /// <summary>
    /// Gets or sets the UTC creation date.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
    
    /// <summary>
    /// Gets or sets the log type.
    /// </summary>
    public OttoLogType LogType
    {
        get => (OttoLogType)LogTypeId;
        set => LogTypeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the log level.
    /// </summary>
    public OttoLogLevel LogLevel
    {
        get => (OttoLogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
}
