/*
 * Writes, searches and deletes OTTO integration log rows through a repository, and can also echo
 * each entry to FNSLogger. LogAsync reads OttoMarketplaceSettings on every call. The showDebugInfo
 * flag decides whether the entry goes to the logger, and LogMode decides whether a row is stored.
 * SearchAsync stacks optional filters on one query, sorts newest first and pages the result. The
 * count, get and delete methods work on the same table.
 */
using Nop.Core;
using Nop.Data;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using Nop.Services.Configuration;
using System.Linq.Expressions;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public class OttoLogService
{
    #region Ctor

    public OttoLogService(FNSLogger zendatraLogger,
        IRepository<OttoLog> logRepository,
        ISettingService settingService)
    {
        _zendatraLogger = zendatraLogger;
        _logRepository = logRepository;
        _settingService = settingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Null, empty or short text is returned unchanged. Longer text is cut and tagged with its full
    /// length. For example, with maxLength 5 a 12-character string becomes its first five
    /// characters, a new line and "... [12 chars]", so the result can be longer than maxLength.
    /// </summary>
    public static string Truncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text;

        return $"{text[..maxLength]}{Environment.NewLine}... [{text.Length} chars]";
    }

    #endregion

    #region Methods

    public virtual async Task LogAsync(OttoAccount account, OttoLogType logType, OttoLogLevel logLevel, string message,
        string details = null, int orderId = 0, int productId = 0, string sku = null,
        int orderRecordId = 0, string salesOrderId = null)
    {
        //the order record's shop order and the OTTO sales order id stand in the order and SKU columns
        orderId = orderId > 0 ? orderId : orderRecordId;
        // The salesOrderId fallback applies only when sku is null, so an empty sku is kept.
        // orderRecordId likewise replaces any orderId that is zero or negative.
        sku ??= salesOrderId;

        try
        {
            // Settings are loaded on each call rather than held in a field, so the current stored
            // mode always applies.
            var settings = await _settingService.LoadSettingAsync<OttoMarketplaceSettings>();

            // The debug echo runs before the LogMode filter, so entries that are not stored still
            // reach the logger. Their details are capped at 20,000 characters.
            if (settings.showDebugInfo)
                await _zendatraLogger.LogMessageAsync(
                    $"Otto {logType}/{logLevel} account={account?.Id ?? 0} order={orderId} product={productId} sku={sku}: {message}" +
                    (string.IsNullOrEmpty(details) ? string.Empty : Environment.NewLine + Truncate(details, 20_000)));

            // This relies on OttoLogLevel ordering, with Warning below Error. Any mode other than
            // the two named ones stores every level.
            var shouldPersist = settings.LogMode switch
            {
                IntegrationLogMode.WarningsAndErrors => logLevel >= OttoLogLevel.Warning,
                IntegrationLogMode.ErrorsOnly => logLevel >= OttoLogLevel.Error,
                _ => true
            };

            if (!shouldPersist)
                return;

            // A null account stores zero for AccountId and StoreId. Details can exceed
            // MaxLoggedBodyLength by the length suffix that Truncate adds. The false argument
            // inserts without publishing an entity event.
            await _logRepository.InsertAsync(new OttoLog
            {
                AccountId = account?.Id ?? 0,
                StoreId = account?.StoreId ?? 0,
                LogType = logType,
                LogLevel = logLevel,
                OrderId = orderId,
                ProductId = productId,
                Sku = CommonHelper.EnsureMaximumLength(sku, 400),
                Message = CommonHelper.EnsureMaximumLength(message, 4000),
                Details = Truncate(details, OttoDefaults.MaxLoggedBodyLength),
                CreatedOnUtc = DateTime.UtcNow
            }, false);
        }
        catch (Exception ex)
        {
            //never let logging disturb the calling flow
            await _zendatraLogger.LogMessageAsync($"Otto — log write failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Each supplied filter narrows the query further, and both date bounds are inclusive. The
    /// default pageSize of int.MaxValue returns all matches on one page.
    /// </summary>
    public virtual async Task<IPagedList<OttoLog>> SearchAsync(DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, int? accountId = null, int? logTypeId = null, int? logLevelId = null,
        int? orderId = null, int? productId = null, string searchText = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _logRepository.Table;

        if (createdFromUtc.HasValue)
            query = query.Where(l => l.CreatedOnUtc >= createdFromUtc.Value);

        if (createdToUtc.HasValue)
            query = query.Where(l => l.CreatedOnUtc <= createdToUtc.Value);

        if (accountId.HasValue)
            query = query.Where(l => l.AccountId == accountId.Value);

        if (logTypeId.HasValue)
            query = query.Where(l => l.LogTypeId == logTypeId.Value);

        if (logLevelId.HasValue)
            query = query.Where(l => l.LogLevelId == logLevelId.Value);

        if (orderId.HasValue)
            query = query.Where(l => l.OrderId == orderId.Value);

        if (productId.HasValue)
            query = query.Where(l => l.ProductId == productId.Value);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            // The trimmed text matches anywhere inside Sku or Message.
            query = query.Where(l => l.Sku.Contains(text) || l.Message.Contains(text));
        }

        // Id breaks ties between equal timestamps, so paging stays stable.
        query = query.OrderByDescending(l => l.CreatedOnUtc).ThenByDescending(l => l.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public virtual async Task<int> CountByOrderAsync(int orderId)
    {
        // This counts by the stored OrderId, which also covers entries that were logged with the
        // orderRecordId fallback.
        return await _logRepository.Table.CountAsync(l => l.OrderId == orderId);
    }

    public virtual async Task<int> CountByProductAsync(int productId)
    {
        return await _logRepository.Table.CountAsync(l => l.ProductId == productId);
    }

    public virtual async Task<OttoLog> GetByIdAsync(int id)
    {
        return await _logRepository.GetByIdAsync(id);
    }

    public virtual async Task DeleteAsync(OttoLog logItem)
    {
        await _logRepository.DeleteAsync(logItem, false);
    }

    public virtual async Task DeleteAsync(int[] ids)
    {
        // Every row whose Id is in the array is removed, and an empty array removes nothing.
        await _logRepository.DeleteAsync(l => ids.Contains(l.Id));
    }

    public virtual async Task<int> DeleteOlderThanAsync(DateTime createdBeforeUtc)
    {
        // The comparison is strict, so rows created exactly at the cutoff are kept. The number of
        // deleted rows is returned.
        return await _logRepository.DeleteAsync(l => l.CreatedOnUtc < createdBeforeUtc);
    }

    public virtual async Task ClearAsync()
    {
        // Empties the whole table in one truncation instead of deleting matching rows.
        await _logRepository.TruncateAsync();
    }

    #endregion

    #region Fields

    protected readonly FNSLogger _zendatraLogger;
    protected readonly IRepository<OttoLog> _logRepository;
    protected readonly ISettingService _settingService;

    #endregion
}
