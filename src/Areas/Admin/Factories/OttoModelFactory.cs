/*
 * Builds the admin-side view data for Otto marketplace pages: an account dropdown, a display model
 * for one product listing row, and the notification text for a manual run. PrepareAccountsAsync
 * fills a caller-supplied list and returns the account id it actually selected, so callers should
 * use that value rather than the one they passed in. The other two methods only read their inputs,
 * using the injected localization and date-time services for display text and user-local times.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;

/// <summary>
/// Represents the admin model factory
/// </summary>
public class OttoModelFactory
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly OttoAccountService _accountService;

    #endregion

    #region Ctor

    public OttoModelFactory(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        OttoAccountService accountService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _accountService = accountService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Returns null when the account is null.
    /// </summary>
    public static string GetAccountDisplayName(OttoAccount account)
    {
        return account?.Name;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Prepare available Otto accounts
    /// </summary>
    /// <param name="items">Items list</param>
    /// <param name="accountId">Account identifier (0 to take the first active account)</param>
    /// <returns>Resolved account identifier</returns>
    public virtual async Task<int> PrepareAccountsAsync(IList<SelectListItem> items, int accountId)
    {
        var accounts = await _accountService.GetAllAccountsAsync(false);
        // An id that matches no loaded account, such as 0, is replaced by the first active
        // account, then by the first account of any state, then by 0 when there are none. For
        // example, with accounts 3 (inactive) and 5 (active) and accountId 0, the result is 5.
        if (!accounts.Any(account => account.Id == accountId))
            accountId = (accounts.FirstOrDefault(account => account.Active) ?? accounts.FirstOrDefault())?.Id ?? 0;

        // The suffix is fetched once, before the loop, and appended to each inactive account's
        // name.
        var inactiveText = await _localizationService.GetResourceAsync(OttoDefaults.LocalesPrefix + "Inactive");
        foreach (var account in accounts)
        {
            var accountDisplayName = GetAccountDisplayName(account);

            //display inactive accounts too, but marked
            if (!account.Active)
                accountDisplayName = $"{accountDisplayName} {inactiveText}";

            // Only the item whose id equals the resolved id is marked selected. With no accounts,
            // nothing is added and 0 is returned.
            items.Add(new SelectListItem(accountDisplayName, account.Id.ToString(), account.Id == accountId));
        }

        return accountId;
    }

    /// <summary>
    /// Prepare Otto product model
    /// </summary>
    /// <param name="row">Otto product row</param>
    /// <param name="product">Catalog product</param>
    /// <returns>Model</returns>
    public virtual async Task<OttoProductModel> PrepareProductModelAsync(OttoProduct row, Product product)
    {
        // A missing catalog product shows as "#" plus the id, e.g. "#42". A non-empty category
        // override replaces the Otto category and sets IsCategoryOverride. LastPrice uses
        // invariant culture with two decimals, so 12.5 becomes "12.50" followed by the currency
        // code. NextAttemptOn is shown only for rows in Error status. Every stored UTC time is
        // converted to the user's time.
        var model = new OttoProductModel
        {
            Id = row.Id,
            AccountId = row.AccountId,
            ProductId = row.ProductId,
            ProductName = product?.Name ?? $"#{row.ProductId}",
            CombinationId = row.CombinationId,
            Sku = row.Sku,
            Ean = row.Ean,
            Moin = row.Moin,
            ShopUrl = row.ShopUrl,
            OttoCategory = string.IsNullOrEmpty(row.CategoryOverride) ? row.OttoCategory : row.CategoryOverride,
            IsCategoryOverride = !string.IsNullOrEmpty(row.CategoryOverride),
            StatusId = row.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(row.Status),
            LastPrice = row.LastPrice.HasValue
                ? $"{row.LastPrice.Value.ToString("0.00", CultureInfo.InvariantCulture)} {OttoDefaults.CurrencyCode}"
                : null,
            LastQuantity = row.LastQuantity,
            LastError = row.LastError,
            LastIssues = row.LastIssues,
            Attempts = row.Attempts,
            NextAttemptOn = row.NextAttemptOnUtc.HasValue && row.Status == OttoProductStatus.Error
                ? await _dateTimeHelper.ConvertToUserTimeAsync(row.NextAttemptOnUtc.Value, DateTimeKind.Utc)
                : null,
            SubmittedOn = row.SubmittedOnUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(row.SubmittedOnUtc.Value, DateTimeKind.Utc)
                : null,
            LastStatusCheck = row.LastStatusCheckUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(row.LastStatusCheckUtc.Value, DateTimeKind.Utc)
                : null,
            UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(row.UpdatedOnUtc, DateTimeKind.Utc)
        };

        return model;
    }

    /// <summary>
    /// Convert a manual run result to its notification message and whether it succeeded
    /// </summary>
    /// <param name="result">Run result</param>
    /// <param name="resourceName">Localization resource name with the processed/succeeded/failed/skipped placeholders</param>
    /// <returns>Notification message and success flag</returns>
    public virtual async Task<(string Message, bool Success)> FormatRunResultAsync(OttoRunResult result, string resourceName)
    {
        // A busy result returns only the busy message with success false, and no counts are
        // reported.
        if (result.IsBusy)
            return (await _localizationService.GetResourceAsync(OttoDefaults.LocalesPrefix + "Admin.Products.Run.Busy"), false);

        // The resource text must take placeholders {0} to {3} in the order processed, succeeded,
        // failed, skipped.
        var message = string.Format(await _localizationService.GetResourceAsync(resourceName),
            result.Processed, result.Succeeded, result.Failed, result.Skipped);
        // Each error message is appended on its own line below the summary.
        if (result.Errors.Any())
            message += Environment.NewLine + string.Join(Environment.NewLine, result.Errors);

        // Success needs both zero failures and no error messages. Failed = 0 with one error gives
        // false, and skipped items do not affect the result.
        return (message, result.Failed == 0 && !result.Errors.Any());
    }

    #endregion
}
