// Stand-in for nopCommerce's Nop.Services.Localization.LanguageService: reads the Language table
// (languages are not limited to stores in the stand-in, so every language belongs to every store).
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Language service
/// </summary>
public partial class LanguageService : ILanguageService
{
    #region Fields

    protected readonly IRepository<Language> _languageRepository;

    #endregion

    #region Ctor

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all languages in display order
    /// </summary>
    /// <param name="showHidden">Whether to include unpublished languages</param>
    /// <param name="storeId">Store identifier (every language belongs to every store here)</param>
    public virtual async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        return await _languageRepository.GetAllAsync(query =>
        {
            if (!showHidden)
                query = query.Where(language => language.Published);

            return query.OrderBy(language => language.DisplayOrder).ThenBy(language => language.Id);
        });
    }

    #endregion
}
