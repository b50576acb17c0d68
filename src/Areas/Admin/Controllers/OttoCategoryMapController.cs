/*
 * Admin endpoints that map nopCommerce store categories to Otto categories per account, and that
 * query the Otto catalog for autocomplete and attribute lookups. List renders the page with an
 * account selector, and the grid then posts to MapList, which builds one row per store category
 * from the stored maps and the inherited mapping of each category. Save writes a single mapping,
 * the search endpoints and Attributes pass through to the catalog service, and RefreshLists clears
 * that service's cached lists for an account. All actions need the plugin management permission,
 * and every JSON action resolves the account first and stops early if it is missing.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers
{
    /// <summary>
    /// Manages Otto category mappings between nopCommerce and Otto categories
    /// </summary>
    public class OttoCategoryMapController : BaseAdminController
    {
        protected readonly OttoAccountService _accountService;
        /// <summary>
        /// Source of the category, brand and category-group lookups, and of the per-account cache
        /// that RefreshLists clears.
        /// </summary>
        protected readonly OttoCatalogService _catalogService;
        protected readonly OttoModelFactory _modelFactory;
        /// <summary>
        /// Holds the stored category maps and resolves the mapping a category inherits from its
        /// ancestors.
        /// </summary>
        protected readonly OttoProductService _ottoProductService;
        protected readonly ICategoryService _categoryService;
        protected readonly ILocalizationService _localizationService;

        public OttoCategoryMapController(ICategoryService categoryService,
            ILocalizationService localizationService,
            OttoAccountService accountService,
            OttoCatalogService catalogService,
            OttoModelFactory modelFactory,
            OttoProductService ottoProductService)
        {
            _categoryService = categoryService;
            _localizationService = localizationService;
            _accountService = accountService;
            _catalogService = catalogService;
            _modelFactory = modelFactory;
            _ottoProductService = ottoProductService;
        }

        /// <summary>
        /// Display the complete list of category mappings
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> List(int accountId = 0)
        {
            var model = new CategoryMapSearchModel();
            // Sets the grid's default page size before the view reads the model.
            model.SetGridPageSize();

            // Fills the account dropdown, and the returned id becomes the account the grid loads
            // first.
            model.AccountId = await _modelFactory.PrepareAccountsAsync(model.AvailableAccounts, accountId);

            // A full path is given because the view lives in the plugin folder, not in the default
            // admin view locations.
            return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoCategoryMap/List.cshtml", model);
        }

        /// <summary>
        /// List the category mappings of an account for the grid
        /// </summary>
        /// <param name="searchModel">Search model</param>
        /// <returns>Model with the category mapping grid data</returns>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> MapList(CategoryMapSearchModel searchModel)
        {
            var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);
            // An unknown account, such as id 0 when none is selected, yields an empty grid rather
            // than an error, so the page still renders.
            if (account == null)
            {
                return Json(new CategoryMapListModel().PrepareToGrid(searchModel, new List<CategoryMapModel>().ToPagedList(searchModel), () => new List<CategoryMapModel>()));
            }

            // Hidden categories are included so they can be mapped too, and this same list is
            // reused below to build the breadcrumbs.
            var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
            // Lets the source of an inherited mapping be turned into a display name without
            // another lookup.
            var categoriesById = categories.ToDictionary(category => category.Id);
            var maps = await _ottoProductService.GetCategoryMapsAsync(account.Id);
            var defaultText = await _localizationService.GetResourceAsync("MelveVo.Otto.CategoryMaps.DefaultValue");
            var rows = new List<CategoryMapModel>();

            foreach (var category in categories)
            {
                // map stays null when the category has no explicit mapping of its own.
                maps.TryGetValue(category.Id, out var map);
                // The mapped-only filter runs before the breadcrumb is built, so skipped
                // categories cost no extra work.
                if (searchModel.MappedOnly && map == null)
                {
                    continue;
                }

                var breadcrumb = await _categoryService.GetFormattedBreadCrumbAsync(category, categories, separator: " > ");
                // The search text is trimmed and matched case-insensitively anywhere in the path.
                // For example, "garden" matches both "Garden" and "Garden > Tools", so child
                // categories appear with their parent.
                if (!string.IsNullOrWhiteSpace(searchModel.SearchCategoryName)
                    && !breadcrumb.Contains(searchModel.SearchCategoryName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // sourceCategoryId names the category that supplied the inherited Otto category.
                var (inheritedCategory, sourceCategoryId) = await _ottoProductService.GetInheritedCategoryAsync(account, category.Id);
                categoriesById.TryGetValue(sourceCategoryId, out var sourceCategory);
                rows.Add(new CategoryMapModel
                {
                    AccountId = account.Id,
                    CategoryId = category.Id,
                    CategoryName = breadcrumb,
                    Name = category.Name,
                    OttoCategory = map?.OttoCategory,
                    InheritedCategory = inheritedCategory,
                    InheritedFrom = sourceCategoryId > 0 && sourceCategory != null ? sourceCategory.Name : defaultText
                });
            }

            // All rows are sorted by full path before paging, so a parent comes just before its
            // children ("Garden" sorts before "Garden > Tools"). Paging happens in memory, so the
            // total count reflects the filtered rows.
            var page = rows.OrderBy(row => row.CategoryName, StringComparer.InvariantCultureIgnoreCase).ToList().ToPagedList(searchModel);
            var model = new CategoryMapListModel().PrepareToGrid(searchModel, page, () => page);

            return Json(model);
        }

        /// <summary>
        /// Save the Otto category selected for a nopCommerce category
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="categoryId">nopCommerce category identifier</param>
        /// <param name="ottoCategory">Otto category</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> Save(int accountId, int categoryId, string ottoCategory)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            var category = await _categoryService.GetCategoryByIdAsync(categoryId);
            // The same account-not-found message is returned whether the account or the category
            // is the one missing.
            if (account == null || category == null)
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.Product.Messages.AccountNotFound");

                return Json(new { success = false, message });
            }

            // ottoCategory is passed on exactly as posted from the grid row.
            await _ottoProductService.SaveOttoCategoryMapAsync(account.Id, category.Id, ottoCategory);

            var updateMessage = await _localizationService.GetResourceAsync("MelveVo.Otto.CategoryMaps.Updated");

            return Json(new { success = true, message = updateMessage });
        }

        /// <summary>
        /// Search Otto categories for autocomplete fields
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="text">Text entered by the administrator</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> SearchCategories(int accountId, string text)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.CategoryMaps.ErrorList");

                return Json(new { success = false, message });
            }

            // A non-empty error takes precedence over any categories returned with it.
            var (categories, error) = await _catalogService.SearchCategoriesAsync(account, text);
            if (!string.IsNullOrEmpty(error))
            {
                return Json(new { success = false, message = error });
            }

            // An empty result still counts as a success; the note is sent together with the empty
            // list so the field can show it.
            if (!categories.Any())
            {
                var emptyMessage = await _localizationService.GetResourceAsync("MelveVo.Otto.CategoryMaps.EmptyList");

                return Json(new { success = true, message = emptyMessage, categories });
            }

            // Only the category title and its group are sent to the autocomplete.
            var results = categories.Select(category => new { name = category.Category, group = category.Group });

            return Json(new { success = true, categories = results });
        }

        /// <summary>
        /// Search Otto brands for autocomplete fields
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="text">Text entered by the administrator</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> SearchBrands(int accountId, string text)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.Product.Messages.AccountNotFound");

                return Json(new { success = false, message });
            }

            // Same flow as SearchCategories: error first, then the empty case, then a projection
            // to id and name.
            var (brands, error) = await _catalogService.SearchBrandsAsync(account, text);
            if (!string.IsNullOrEmpty(error))
            {
                return Json(new { success = false, message = error });
            }

            if (!brands.Any())
            {
                var emptyMessage = await _localizationService.GetResourceAsync("MelveVo.Otto.BrandList.EmptyList");

                return Json(new { success = true, message = emptyMessage, brands });
            }

            var results = brands.Select(brand => new { id = brand.Id, name = brand.Name });

            return Json(new { success = true, brands = results });
        }

        /// <summary>
        /// Get the attributes of an Otto category for the product selector
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="category">Otto category title</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> Attributes(int accountId, string category)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.Product.Messages.AccountNotFound");

                return Json(new { success = false, message });
            }

            // Checked before calling the catalog service, so a blank title never reaches it.
            if (string.IsNullOrWhiteSpace(category))
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.CategoryMaps.CategoryRequired");

                return Json(new { success = false, message });
            }

            var (group, error) = await _catalogService.GetCategoryGroupAsync(account, category);
            // A missing group reports the service's error when it gave one, and otherwise the
            // localized category-not-found text.
            if (group == null)
            {
                var message = error ?? await _localizationService.GetResourceAsync("MelveVo.Otto.Product.Messages.CategoryNotFound");

                return Json(new { success = false, message });
            }

            // Attributes used for product selection come first, then required ones, then the rest
            // by name. For example, a required attribute "Color" that is also a selection
            // attribute sorts ahead of a required "Material", which sorts ahead of an optional
            // "Weight".
            var attributes = (group.Attributes ?? new List<Api.AttributeDefinition>())
                .OrderByDescending(attribute => attribute.FeatureRelevance?.Contains("PRODUCT_SELECTION") ?? false ? 1 : 0)
                .ThenByDescending(attribute => attribute.Relevance == "REQUIRED" ? 1 : 0)
                .ThenBy(attribute => attribute.Name)
                .Select(attribute => new
                {
                    name = attribute.Name,
                    relevance = attribute.Relevance,
                    featureRelevance = string.Join(", ", attribute.FeatureRelevance ?? new List<string>()),
                    unit = attribute.Unit,
                    multiValue = attribute.MultiValue ?? false,
                    values = string.Join(", ", (attribute.AllowedValues?.Any() ?? false ? attribute.AllowedValues : attribute.RecommendedValues ?? new List<string>()).Take(100)),
                    allowed = attribute.AllowedValues?.Any() ?? false
                });

            // The title is echoed back trimmed, and missing variation themes are sent as an empty
            // list.
            return Json(new { success = true, category = category.Trim(), group = group.Name, title = group.Title, variationThemes = group.VariationThemes ?? new List<string>(), attributes });
        }

        /// <summary>
        /// Clear the cached Otto lists of an account
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> RefreshLists(int accountId)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
            {
                var message = await _localizationService.GetResourceAsync("MelveVo.Otto.Product.Messages.AccountNotFound");

                return Json(new { success = false, message });
            }

            // Only this account's cached lists are cleared, so the next search or attribute
            // request loads them again.
            await _catalogService.ClearCacheAsync(account.Id);
            var updatedMessage = await _localizationService.GetResourceAsync("MelveVo.Otto.BrandList.Updated");

            return Json(new { success = true, message = updatedMessage });
        }
    }
}
