// Stand-in for nopCommerce's Nop.Services.Security.PermissionService: sign-in is not rebuilt, the one
// admin customer is the current customer and holds every permission (DESIGN.md).
namespace Nop.Services.Security;

/// <summary>
/// Permission service
/// </summary>
public partial class PermissionService : IPermissionService
{
    /// <summary>
    /// Authorizes the current customer (the admin, who holds every permission) for a named permission
    /// </summary>
    /// <param name="permissionSystemName">Permission system name</param>
    /// <returns>True for any named permission; false for an empty name</returns>
    public virtual Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        return Task.FromResult(!string.IsNullOrEmpty(permissionSystemName));
    }
}
