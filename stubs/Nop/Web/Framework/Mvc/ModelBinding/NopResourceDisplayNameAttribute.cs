// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.ModelBinding.NopResourceDisplayNameAttribute: a display name taken from
// a locale string resource.
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Represents a display name read from the locale string resource with the given key
/// </summary>
public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="resourceKey">Locale string resource key</param>
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    /// <summary>Gets the locale string resource key</summary>
    public string ResourceKey { get; }

    /// <summary>
    /// Gets the localized value of the resource key through the current request's localization service;
    /// outside a request the key itself
    /// </summary>
    public override string DisplayName
    {
        get
        {
            var localizationService = new HttpContextAccessor().HttpContext?.RequestServices?.GetService<ILocalizationService>();
            if (localizationService == null)
                return ResourceKey;

            return localizationService.GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
        }
    }
}
