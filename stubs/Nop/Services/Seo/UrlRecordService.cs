// Stand-in for nopCommerce's Nop.Services.Seo.UrlRecordService: slugs from the UrlRecord table (EntityName = the entity's class name).
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;

namespace Nop.Services.Seo;

/// <summary>
/// URL record service
/// </summary>
public partial class UrlRecordService : IUrlRecordService
{
    #region Fields

    protected readonly IRepository<UrlRecord> _urlRecordRepository;

    #endregion

    #region Ctor

    public UrlRecordService(IRepository<UrlRecord> urlRecordRepository)
    {
        _urlRecordRepository = urlRecordRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets the active slug of an entity for the language (falling back to the standard one), or ""</summary>
    public virtual async Task<string> GetSeNameAsync<T>(T entity, int? languageId = null) where T : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        var entityName = entity.GetType().Name;
        var language = languageId ?? 0;

        var records = await _urlRecordRepository.Table
            .Where(record => record.EntityId == entity.Id && record.EntityName == entityName && record.IsActive
                && (record.LanguageId == language || record.LanguageId == 0))
            .OrderByDescending(record => record.LanguageId)
            .ThenByDescending(record => record.Id)
            .ToListAsync();

        return records.FirstOrDefault()?.Slug ?? string.Empty;
    }

    #endregion
}
