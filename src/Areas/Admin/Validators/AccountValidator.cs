/*
 * Validates the admin form model for a marketplace account by registering one FluentValidation
 * rule chain per field in the constructor, each with a localized message. Some fields are checked
 * unconditionally, others only under conditions: the client secret depends on HasClientSecret, the
 * product-safety name and address require each other, and carrier checks run only when shipment
 * upload is enabled. Two static predicates cover optional free-text fields, one for GUID-shaped
 * identifiers and one for a processing time given as either a default keyword or a day count.
 */
using System;
using System.Linq;
using FluentValidation;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;
using System.Globalization;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Validators;

/// <summary>
/// Represents an account model validator
/// </summary>
public class AccountValidator : BaseNopValidator<AccountModel>
{
    /// <summary>
    /// Blank input or the default keyword (matched case-insensitively after trimming) is valid.
    /// Anything else must be a plain integer from 1 to 99. NumberStyles.None rejects signs and
    /// group separators, so "5" passes while "+5" and "1,000" fail, and "0" and "100" fail the
    /// range check.
    /// </summary>
    private static bool BeValidProcessingTime(string processingTime)
    {
        if (string.IsNullOrWhiteSpace(processingTime) ||
            string.Equals(processingTime.Trim(), OttoDefaults.DefaultProcessingTime, StringComparison.InvariantCultureIgnoreCase))
            return true;

        if (!int.TryParse(processingTime.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var days))
            return false;

        return days is >= 1 and <= 99;
    }

    /// <summary>
    /// Blank counts as valid, so the identifier stays optional. Any non-blank value must parse as a
    /// GUID after trimming.
    /// </summary>
    private static bool BeValidGuidOrEmpty(string value)
    {
        return string.IsNullOrWhiteSpace(value) || Guid.TryParse(value.Trim(), out _);
    }

    public AccountValidator(ILocalizationService localizationService)
    {
        RuleFor(model => model.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.Name.Required"));

        RuleFor(model => model.StoreId)
            .GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.StoreId.Required"));

        RuleFor(model => model.ClientId)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ClientId.Required"));

        // Required only when HasClientSecret is false. Otherwise a blank secret passes.
        RuleFor(model => model.ClientSecret)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ClientSecret.Required"))
            .When(model => !model.HasClientSecret);

        // Accepts one or more tokens made of word characters, colons, dots or hyphens, separated
        // by whitespace, with optional surrounding whitespace. For example, "orders products:read"
        // passes and "a,b" fails. The rule is skipped when the field is blank.
        RuleFor(model => model.Scopes)
            .Matches("^\\s*[\\w:.-]+(\\s+[\\w:.-]+)*\\s*$")
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.Scopes.Unsupported"))
            .When(model => !string.IsNullOrWhiteSpace(model.Scopes));

        RuleFor(model => model.ShippingProfileId)
            .Must(BeValidGuidOrEmpty)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ShippingProfileId.Invalid"));

        RuleFor(model => model.ProcessingTime)
            .Must(BeValidProcessingTime)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ProcessingTime.Invalid"));

        // This rule and the next make the product-safety name and address depend on each other.
        // Filling in either one makes the other mandatory, while leaving both blank passes.
        RuleFor(model => model.ProductSafetyAddress)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyAddress.Required"))
            .When(model => !string.IsNullOrWhiteSpace(model.ProductSafetyName));

        RuleFor(model => model.ProductSafetyName)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyName.Required"))
            .When(model => !string.IsNullOrWhiteSpace(model.ProductSafetyAddress));

        // Email is required when a safety name is given and no URL is set. With a URL present, the
        // email may stay empty.
        RuleFor(model => model.ProductSafetyEmail)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyEmail.Required"))
            .When(model => !string.IsNullOrWhiteSpace(model.ProductSafetyName) && string.IsNullOrWhiteSpace(model.ProductSafetyUrl));

        // Checks the email format whenever a value is entered, independent of the required rule
        // above.
        RuleFor(model => model.ProductSafetyEmail)
            .IsEmailAddress()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.WrongEmail"))
            .When(model => !string.IsNullOrWhiteSpace(model.ProductSafetyEmail));

        // Inclusive range: -90 and 1000 are both accepted.
        RuleFor(model => model.PriceMarkupPercent)
            .InclusiveBetween(-90, 1000)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.PriceMarkupPercent.Invalid"));

        RuleFor(model => model.QuantityReserve)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.QuantityReserve.Invalid"));

        RuleFor(model => model.MaxQuantity)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.MaxQuantity.Invalid"));

        RuleFor(model => model.DefaultQuantity)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.DefaultQuantity.Invalid"));

        // By default the When condition covers both validators in this chain. The address is
        // required when orders are imported, and its format is checked whenever a value is
        // entered. Both failures show the same Required message.
        RuleFor(model => model.VirtualCustomerEmail)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.VirtualCustomerEmail.Required"))
            .IsEmailAddress()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.VirtualCustomerEmail.Required"))
            .When(model => model.ImportOrders || !string.IsNullOrWhiteSpace(model.VirtualCustomerEmail));

        // Checked only when UploadShipments is set. The trimmed value must match an entry of
        // OttoDefaults.Carriers, ignoring case.
        RuleFor(model => model.DefaultCarrier)
            .Must(carrier => OttoDefaults.Carriers.Contains(carrier?.Trim(), StringComparer.InvariantCultureIgnoreCase))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.DefaultCarrier.Invalid"))
            .When(model => model.UploadShipments);

        RuleFor(model => model.ReturnCarrier)
            .Must(carrier => OttoDefaults.ReturnCarriers.Contains(carrier?.Trim(), StringComparer.InvariantCultureIgnoreCase))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ReturnCarrier.Invalid"))
            .When(model => model.UploadShipments);

        // Uses the same optional-GUID rule as ShippingProfileId.
        RuleFor(model => model.ReturnAddressCarrierId)
            .Must(BeValidGuidOrEmpty)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.Plugins.ZENDATRA.Otto.Fields.ReturnAddressCarrierId.Invalid"));
    }
}
