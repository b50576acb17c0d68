// Stand-in for nopCommerce's Nop.Services.Localization.ILanguageService: the shop's languages.
using Nop.Core.Domain.Localization;

namespace Nop.Services.Localization;

/// <summary>
/// Language service interface
/// </summary>
public partial interface ILanguageService
{
    /// <summary>Gets all languages (published only unless showHidden), in display order</summary>
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
}
