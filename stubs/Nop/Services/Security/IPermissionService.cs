// Stand-in for nopCommerce's Nop.Services.Security.IPermissionService: permission checks by system name.
namespace Nop.Services.Security;

/// <summary>
/// Permission service interface
/// </summary>
public partial interface IPermissionService
{
    /// <summary>Authorizes the current customer for the permission with the system name</summary>
    Task<bool> AuthorizeAsync(string permissionSystemName);
}
