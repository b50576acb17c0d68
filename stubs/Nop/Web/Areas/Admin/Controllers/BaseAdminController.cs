// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Controllers.BaseAdminController: the base of admin controllers (Admin area,
// posted forms carry the antiforgery token).
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Represents the base admin controller
/// </summary>
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public abstract partial class BaseAdminController : Controller
{
}
