// Stand-in for nopCommerce's Nop.Services.Seo.IUrlRecordService: the search engine name (slug) of an entity.
using Nop.Core;

namespace Nop.Services.Seo;

/// <summary>
/// URL record service
/// </summary>
public partial interface IUrlRecordService
{
    /// <summary>Gets the active slug of an entity for the language (falling back to the standard one), or ""</summary>
    /// <param name="entity">Entity</param>
    /// <param name="languageId">Language identifier; null or 0 for the standard slug</param>
    Task<string> GetSeNameAsync<T>(T entity, int? languageId = null) where T : BaseEntity;
}
