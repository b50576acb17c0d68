// Stand-in for nopCommerce's Nop.Web.Framework.Components.NopViewComponent: the base class of view components (widgets).
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Components;

/// <summary>
/// Represents the base view component
/// </summary>
public abstract partial class NopViewComponent : ViewComponent
{
}
