/*
 * Supplies selection data for Otto product entry: the brand list, category leaves, the catalog
 * group of one category and shipping profiles, each read for a given account through
 * OttoHttpClient, mostly page by page. Brand, category and category-group results go into the
 * static cache under keys built by PrepareKey, so repeated calls skip the HTTP requests until the
 * cache time elapses. Shipping profiles are requested fresh on every call. The search methods
 * filter the lists returned by the getters in memory. HTTP failures are logged through
 * OttoLogService and returned as the error half of a tuple.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Caching;
using Newtonsoft.Json.Linq;
using System.Net;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
///     Liefert dynamische Auswahldaten fuer die Produktdaten-Eingabe
/// </summary>
public class OttoCatalogService
{
    /// <summary>
    /// Injected cache, HTTP client and log service, shared by all methods; the cache holds the
    /// per-account catalog data.
    /// </summary>
    protected readonly IStaticCacheManager _staticCacheManager;
    protected readonly OttoHttpClient _ottoHttpClient;
    protected readonly OttoLogService _logService;

    /// <summary>
    ///     Konstruktor
    /// </summary>
    public OttoCatalogService(IStaticCacheManager staticCacheManager,
       OttoHttpClient ottoHttpClient,
       OttoLogService logService)
    {
        _staticCacheManager = staticCacheManager;
        _ottoHttpClient = ottoHttpClient;
        _logService = logService;
    }

    #region Methods

    /// <summary>
    /// Builds a key whose parameters start with the account id and are followed by any extra
    /// parameters, so each account gets its own entries; e.g. account 7 and category "shoes" give
    /// parameters 7, "shoes". Every key gets the catalog cache time, replacing the key's own.
    /// </summary>
    protected CacheKey PrepareKey(CacheKey key, OttoAccount account, params object[] parameters)
    {
        var cacheKey = _staticCacheManager
           .PrepareKeyForDefaultCache(key, new object[] { account.Id }.Concat(parameters).ToArray());
        cacheKey.CacheTime = OttoDefaults.CatalogCacheTime;

        return cacheKey;
    }

    /// <summary>
    ///     Liest die von Otto bereitgestellte Markenliste
    /// </summary>
    public virtual async Task<(IList<OttoBrandInfo> Items, string Error)> GetBrandsAsync(OttoAccount account)
    {
        // Without credentials no request is made and nothing is cached; the error text comes back
        // with an empty list.
        if (!OttoAccountService.HasCredentials(account))
        {
            return (new List<OttoBrandInfo>(), "OTTO-Konto unvollstaendig angelegt.");
        }

        var cacheKey = PrepareKey(OttoDefaults.BrandsCacheKey, account);
        // A cache hit is returned as is and also skips the information log below.
        var brands = await _staticCacheManager.GetAsync<List<OttoBrandInfo>>(cacheKey);
        if (brands != null)
        {
            return (brands, null);
        }

        brands = new List<OttoBrandInfo>();
        // total counts every record Otto sent, unusable ones included, for the log; brands.Count
        // after filtering gives the usable number.
        var total = 0;
        var page = 0;
        // The page limit caps the requests; if it is reached while Otto still reports more pages,
        // the partial list is cached anyway.
        while (page < OttoDefaults.MaxBrandPages)
        {
            var response = await _ottoHttpClient.GetBrandsAsync(account, page);
            // A failure on any page discards the pages already read and caches nothing, so the
            // next call starts again at page 0.
            if (!response.IsSuccess)
            {
                await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Error,
                   $"Die Marken-Liste konnte von OTTO nicht gelesen werden: Seite {page}, {response.Error}", response.FormatDetails());

                return (new List<OttoBrandInfo>(), response.Error);
            }

            var records = response.Data?.Brands ?? new List<Brand>();
            total += records.Count;
            // Keeps only brands flagged usable with non-blank id and name, trimmed; e.g. a page of
            // three records with one unusable adds two entries while total grows by three.
            brands.AddRange(records
               .Where(brand => brand.Usable && !string.IsNullOrWhiteSpace(brand.Id) && !string.IsNullOrWhiteSpace(brand.Name))
               .Select(brand => new OttoBrandInfo
               {
                   Id = brand.Id.Trim(),
                   Name = brand.Name.Trim()
               }));

            // Paging stops on an empty page or when the response carries no next link.
            if (!records.Any() || !OttoHttpClient.HasNextLink(response.Data?.Links))
            {
                break;
            }

            page++;
        }

        // Duplicate ids keep their first occurrence (ids compare case-sensitively), then the list
        // is sorted by name ignoring case, so later lookups see a name-ordered list.
        brands = brands
           .DistinctBy(brand => brand.Id)
           .OrderBy(brand => brand.Name, StringComparer.InvariantCultureIgnoreCase)
           .ToList();
        await _staticCacheManager.SetAsync(cacheKey, brands);
        await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Information,
           $"{total} Marken von OTTO gelesen, {brands.Count} verwendbare fuer den Katalog ermittelt.");

        return (brands, null);
    }

    /// <summary>
    ///     Liefert die eindeutige Marken-Id zu einem Anzeigenamen (Gross-/Kleinschreibung egal)
    /// </summary>
    public virtual async Task<string> FindBrandIdByNameAsync(OttoAccount account, string name)
    {
        // Blank names return null without loading any brands.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var brands = await GetBrandsAsync(account);
        // An error from GetBrandsAsync yields an empty list and therefore null; when several
        // brands share a name, the first in the sorted list wins.
        return brands.Items
           .FirstOrDefault(brand => string.Equals(brand.Name, name.Trim(), StringComparison.InvariantCultureIgnoreCase))
          ?.Id;
    }

    /// <summary>
    ///     Sucht Marken fuer die oeffentliche Auswahlhilfe
    /// </summary>
    public virtual async Task<(IList<OttoBrandInfo> Items, string Error)> SearchBrandsAsync(OttoAccount account, string text)
    {
        var (brands, error) = await GetBrandsAsync(account);
        // On error the text is passed on with an empty list; blank search text gives an empty list
        // with a null error.
        if (!string.IsNullOrEmpty(error) || string.IsNullOrWhiteSpace(text))
        {
            return (new List<OttoBrandInfo>(), error);
        }

        text = text.Trim();

        // Matches are a case-insensitive substring of the name or an exact id. Ordering by the
        // negated StartsWith puts prefix matches first because false sorts before true, e.g. for
        // "ad" "Adidas" precedes "Nomad". Results are capped at MaxSearchResults.
        var items = brands
           .Where(brand => brand.Name.Contains(text, StringComparison.InvariantCultureIgnoreCase)
               || string.Equals(brand.Id, text, StringComparison.InvariantCultureIgnoreCase))
           .OrderBy(brand => !brand.Name.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
           .ThenBy(brand => brand.Name, StringComparer.InvariantCultureIgnoreCase)
           .Take(OttoDefaults.MaxSearchResults)
           .ToList();

        return (items, null);
    }

    /// <summary>
    ///     Liest die von Otto bereitgestellten Kategorieblaetter
    /// </summary>
    public virtual async Task<(IList<OttoCategoryInfo> Items, string Error)> GetCategoriesAsync(OttoAccount account)
    {
        if (!OttoAccountService.HasCredentials(account))
        {
            return (new List<OttoCategoryInfo>(), "OTTO-Konto unvollstaendig angelegt.");
        }

        var cacheKey = PrepareKey(OttoDefaults.CategoriesCacheKey, account);
        var categories = await _staticCacheManager.GetAsync<List<OttoCategoryInfo>>(cacheKey);
        if (categories != null)
        {
            return (categories, null);
        }

        categories = new List<OttoCategoryInfo>();
        var page = 0;
        while (page < OttoDefaults.MaxCategoryPages)
        {
            var response = await _ottoHttpClient.GetCategoriesAsync(account, page);
            if (!response.IsSuccess)
            {
                // Details are cut to 20000 characters before logging, unlike the brand error.
                await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Error,
                   $"Die Kategorie-Liste konnte von OTTO nicht gelesen werden: Seite {page}, {response.Error}",
                   OttoLogService.Truncate(response.FormatDetails(), 20000));

                return (new List<OttoCategoryInfo>(), response.Error);
            }

            // Every non-blank name in a group becomes one entry carrying that group's name, so a
            // category listed in two groups first yields two entries.
            var groups = response.Data?.Groups ?? new List<CategoryGroup>();
            foreach (var group in groups)
            {
                foreach (var category in group.Categories ?? new List<string>())
                {
                    if (!string.IsNullOrWhiteSpace(category))
                    {
                        categories.Add(new OttoCategoryInfo { Category = category.Trim(), Group = group.Name });
                    }
                }
            }

            // Same stop rule as the brand loop: a page without groups or without a next link ends
            // paging.
            if (!groups.Any() || !OttoHttpClient.HasNextLink(response.Data?.Links))
            {
                break;
            }

            page++;
        }

        // Case-insensitive deduplication keeps the first entry in paging order, so a category in
        // two groups keeps the group seen first; the logged count is taken after deduplication.
        categories = categories
           .DistinctBy(category => category.Category, StringComparer.InvariantCultureIgnoreCase)
           .OrderBy(category => category.Category, StringComparer.InvariantCultureIgnoreCase)
           .ToList();
        await _staticCacheManager.SetAsync(cacheKey, categories);
        await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Information,
           $"{categories.Count} Kategorien von OTTO gelesen.");

        return (categories, null);
    }

    /// <summary>
    ///     Sucht Kategorieblaetter fuer die oeffentliche Auswahlhilfe
    /// </summary>
    public virtual async Task<(IList<OttoCategoryInfo> Items, string Error)> SearchCategoriesAsync(OttoAccount account, string text)
    {
        var (categories, error) = await GetCategoriesAsync(account);
        if (!string.IsNullOrEmpty(error) || string.IsNullOrWhiteSpace(text))
        {
            // Blank text returns an empty list with a null error; an error is passed through.
            return (new List<OttoCategoryInfo>(), error);
        }

        text = text.Trim();

        // Matches on the category or its group name, a null group counting as no match; prefix
        // matches on the category name come first, then alphabetical order.
        var items = categories
           .Where(category => category.Category.Contains(text, StringComparison.InvariantCultureIgnoreCase)
               || (category.Group?.Contains(text, StringComparison.InvariantCultureIgnoreCase) ?? false))
           .OrderBy(category => !category.Category.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
           .ThenBy(category => category.Category, StringComparer.InvariantCultureIgnoreCase)
           .Take(OttoDefaults.MaxSearchResults)
           .ToList();

        return (items, null);
    }

    /// <summary>
    ///     Liefert die Katalogstruktur zum Kategorienamen
    /// </summary>
    public virtual async Task<(CategoryGroup Group, string Error)> GetCategoryGroupAsync(OttoAccount account, string category)
    {
        // Blank category or missing credentials return neither a group nor an error, unlike the
        // list methods.
        if (string.IsNullOrWhiteSpace(category) || !OttoAccountService.HasCredentials(account))
        {
            return (null, null);
        }

        category = category.Trim();

        // The key uses the lower-cased name, so "Shoes" and "shoes" share one cache entry.
        var cacheKey = PrepareKey(OttoDefaults.CategoryGroupCacheKey, account, category.ToLowerInvariant());
        var cached = await _staticCacheManager.GetAsync<CategoryGroup>(cacheKey);
        if (cached != null)
        {
            return (cached, null);
        }

        var response = await _ottoHttpClient.GetCategoryAsync(account, category);
        // A 404 returns a message asking for a list refresh; it is neither logged nor cached.
        if (response.StatusCode == (int)HttpStatusCode.NotFound)
        {
            return (null, $"Otto.de reconises the category {category} selected by you no longer. Please refresh the category list.");
        }

        if (!response.IsSuccess)
        {
            await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Error,
               $"Kategorie {category} wurde von OTTO nicht gefunden: {response.Error}", response.FormatDetails());

            return (null, response.Error);
        }

        //passende Gruppe vorziehen, sonst erste vorhandene verwenden
        var group = response.Data?.Groups
           ?.FirstOrDefault(item => item.Categories != null
                && item.Categories.Any(name => string.Equals(name, category, StringComparison.InvariantCultureIgnoreCase)))
            ?? response.Data?.Groups?.FirstOrDefault();

        // A response without any group is reported like an unknown category.
        if (group == null)
        {
            return (null, $"Otto.de reconises the category {category} selected by you no longer. Please refresh the category list.");
        }

        // Only a resolved group is cached, so failures are retried on the next call.
        await _staticCacheManager.SetAsync(cacheKey, group);

        return (group, null);
    }

    /// <summary>
    ///     Liest die Versandprofile
    /// </summary>
    public virtual async Task<(IList<ShippingProfile> Items, string Error)> GetShippingProfilesAsync(OttoAccount account)
    {
        if (!OttoAccountService.HasCredentials(account))
        {
            return (new List<ShippingProfile>(), "OTTO-Konto unvollstaendig angelegt.");
        }

        // Nothing here is cached; each call requests the profiles again.
        var profiles = new List<ShippingProfile>();
        string continuationId = null;

        // At most 10 pages are read; a null continuationId requests the first page.
        for (var page = 0; page < 10; page++)
        {
            var response = await _ottoHttpClient.GetShippingProfilesAsync(account, continuationId);
            if (!response.IsSuccess)
            {
                await _logService.LogAsync(account, OttoLogType.Catalog, OttoLogLevel.Warning,
                   $"Versandprofile konnten nicht gelesen werden: {response.Error}", response.FormatDetails());

                // Unlike brands and categories, profiles gathered from earlier pages are returned
                // together with the error.
                return (profiles, response.Error);
            }

            // Profiles without an id are dropped.
            profiles.AddRange(response.Data?.Results?.Where(profile => !string.IsNullOrWhiteSpace(profile.ShippingProfileId)) ?? Array.Empty<ShippingProfile>());

            // The next link is read only when links is a JSON object; any other shape leaves it
            // null and ends paging.
            var nextLink = response.Data?.Links?.Type == JTokenType.Object
                ? response.Data.Links.Value<string>("next")
                : null;

            // Reset on each page so a token from the previous page is never sent again.
            continuationId = null;
            if (!string.IsNullOrWhiteSpace(nextLink) && nextLink.Contains("continuationId=", StringComparison.InvariantCultureIgnoreCase))
            {
                // The token is the text after "continuationId=" up to the next "&", URL-decoded;
                // e.g. "...?limit=50&continuationId=ab%2Bc&x=1" yields "ab+c".
                continuationId = Uri.UnescapeDataString(nextLink.Substring(nextLink.IndexOf("continuationId=",
                    StringComparison.InvariantCultureIgnoreCase) + "continuationId=".Length).Split('&')[0]);
            }

            // No token means the last page was reached.
            if (string.IsNullOrEmpty(continuationId))
            {
                break;
            }
        }

        return (profiles, null);
    }

    /// <summary>
    ///     Leert den Katalog-Cache eines Kontos
    /// </summary>
    public virtual async Task ClearCacheAsync(int accountId)
    {
        // Removes cache entries under the account prefix for this id; PrepareKey places the
        // account id first in every catalog key.
        await _staticCacheManager.RemoveByPrefixAsync(OttoDefaults.AccountCacheKeyPrefix, accountId);
    }

    #endregion
}
