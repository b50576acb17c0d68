// Stand-in for nopCommerce's Nop.Services.Customers.ICustomerService: the customer, password and role calls the plug-in makes.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Customers;

/// <summary>
/// Customer service
/// </summary>
public partial interface ICustomerService
{
    /// <summary>Gets the first customer with the e-mail (deleted ones included), or null</summary>
    Task<Customer> GetCustomerByEmailAsync(string email);

    /// <summary>Gets the built-in customer that background tasks act as, creating it on first use</summary>
    Task<Customer> GetOrCreateBackgroundTaskUserAsync();

    /// <summary>Inserts a customer</summary>
    Task InsertCustomerAsync(Customer customer);

    /// <summary>Updates a customer</summary>
    Task UpdateCustomerAsync(Customer customer);

    /// <summary>Inserts a customer password</summary>
    Task InsertCustomerPasswordAsync(CustomerPassword customerPassword);

    /// <summary>Gets a customer role by system name, or null</summary>
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);

    /// <summary>Inserts a customer role</summary>
    Task InsertCustomerRoleAsync(CustomerRole customerRole);

    /// <summary>Gets the roles of a customer</summary>
    /// <param name="customer">Customer</param>
    /// <param name="showHidden">Whether to include inactive roles</param>
    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false);

    /// <summary>Adds a customer to a role (once)</summary>
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);

    /// <summary>Removes a customer from a role</summary>
    Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);

    /// <summary>Gets a value indicating whether the customer is in the role</summary>
    /// <param name="customer">Customer</param>
    /// <param name="customerRoleSystemName">Role system name</param>
    /// <param name="onlyActiveCustomerRoles">Whether only active roles count</param>
    Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true);
}
