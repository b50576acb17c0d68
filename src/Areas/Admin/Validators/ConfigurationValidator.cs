/*
 * Registers FluentValidation range rules for the admin configuration model, one for each numeric
 * setting, and pairs each rule with a localized error message looked up under the plugin's
 * resource prefix.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Validators;

/// <summary>
/// Validates the Otto configuration form.
/// </summary>
public class ConfigurationValidator : BaseNopValidator<ConfigurationModel>
{
    /// <summary>
    /// Every rule is registered once, when the validator is constructed, and each rule checks only
    /// its own property.
    /// </summary>
    public ConfigurationValidator(ILocalizationService localizationService)
    {
        // Only a lower bound is set, so zero is accepted and there is no upper limit.
        RuleFor(model => model.LogRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(OttoDefaults.ResourcePrefix + "Config.LogRetentionDays.Invalid"));

        // Both bounds are inclusive, so 1 and 365 pass while 0 or 366 fail.
        RuleFor(model => model.PiiRetentionDays)
            .InclusiveBetween(1, 365)
            .WithMessageAwait(localizationService.GetResourceAsync(OttoDefaults.ResourcePrefix + "Config.PiiRetentionDays.Invalid"));

        RuleFor(model => model.MaxAttempts)
            .InclusiveBetween(1, 100)
            .WithMessageAwait(localizationService.GetResourceAsync(OttoDefaults.ResourcePrefix + "Config.Scheduler.MaxAttempts.Invalid"));

        // A value of 5000 passes and 5001 fails.
        RuleFor(model => model.ProductsPerRun)
            .InclusiveBetween(1, 5000)
            .WithMessageAwait(localizationService.GetResourceAsync(OttoDefaults.ResourcePrefix + "Config.Scheduler.ProductsPerRun.Invalid"));

        RuleFor(model => model.PriceQuantityPerRun)
            .InclusiveBetween(1, 10000)
            .WithMessageAwait(localizationService.GetResourceAsync(OttoDefaults.ResourcePrefix + "Config.Scheduler.PriceQuantityPerRun.Invalid"));
    }
}
