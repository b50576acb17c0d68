// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Filters.CheckPermissionAttribute: lets an admin action run only when the
// permission service grants the current customer every named permission.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>
/// Requires the named permissions for an action
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class CheckPermissionAttribute : Attribute, IAsyncAuthorizationFilter
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="permissionSystemNames">System names of the required permissions</param>
    public CheckPermissionAttribute(params string[] permissionSystemNames)
    {
        PermissionSystemNames = permissionSystemNames ?? [];
    }

    /// <summary>Gets the system names of the required permissions</summary>
    public string[] PermissionSystemNames { get; }

    /// <summary>
    /// Refuses the request with 403 when a permission is not granted
    /// </summary>
    /// <param name="context">Authorization filter context</param>
    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();

        foreach (var permissionSystemName in PermissionSystemNames)
        {
            if (await permissionService.AuthorizeAsync(permissionSystemName))
                continue;

            context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
            return;
        }
    }
}
