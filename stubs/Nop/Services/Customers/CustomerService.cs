// Stand-in for nopCommerce's Nop.Services.Customers.CustomerService: ICustomerService over the Customer tables.
using LinqToDB;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

/// <summary>
/// Customer service
/// </summary>
public partial class CustomerService : ICustomerService
{
    #region Constants

    /// <summary>Gets the system name of the built-in customer that background tasks act as</summary>
    public const string BackgroundTaskCustomerName = "BackgroundTask";

    #endregion

    #region Fields

    protected readonly IRepository<Customer> _customerRepository;
    protected readonly IRepository<CustomerCustomerRoleMapping> _customerCustomerRoleMappingRepository;
    protected readonly IRepository<CustomerPassword> _customerPasswordRepository;
    protected readonly IRepository<CustomerRole> _customerRoleRepository;

    #endregion

    #region Ctor

    public CustomerService(IRepository<Customer> customerRepository,
        IRepository<CustomerCustomerRoleMapping> customerCustomerRoleMappingRepository,
        IRepository<CustomerPassword> customerPasswordRepository,
        IRepository<CustomerRole> customerRoleRepository)
    {
        _customerRepository = customerRepository;
        _customerCustomerRoleMappingRepository = customerCustomerRoleMappingRepository;
        _customerPasswordRepository = customerPasswordRepository;
        _customerRoleRepository = customerRoleRepository;
    }

    #endregion

    #region Customers

    /// <summary>Gets the first customer with the e-mail (deleted ones included), or null</summary>
    public virtual async Task<Customer> GetCustomerByEmailAsync(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return null;

        var address = email.Trim().ToLowerInvariant();

        return await _customerRepository.Table
            .Where(customer => customer.Email.ToLower() == address)
            .OrderBy(customer => customer.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>Gets the built-in customer that background tasks act as, creating it on first use</summary>
    public virtual async Task<Customer> GetOrCreateBackgroundTaskUserAsync()
    {
        // The stub looks the record up directly on every call and, when it creates one, only
        // inserts it. nopCommerce also assigns the new record to the Guests role.
        var customer = await _customerRepository.Table
            .Where(item => item.IsSystemAccount && item.SystemName == BackgroundTaskCustomerName)
            .OrderBy(item => item.Id)
            .FirstOrDefaultAsync();
        if (customer is not null)
            return customer;

        var now = DateTime.UtcNow;
        customer = new Customer
        {
            CustomerGuid = Guid.NewGuid(),
            Email = "builtin@background-task-record.com",
            AdminComment = "Built-in system record used for background tasks.",
            Active = true,
            IsSystemAccount = true,
            SystemName = BackgroundTaskCustomerName,
            CreatedOnUtc = now,
            LastActivityDateUtc = now
        };
        await _customerRepository.InsertAsync(customer);

        return customer;
    }

    /// <summary>Inserts a customer</summary>
    public virtual async Task InsertCustomerAsync(Customer customer)
    {
        await _customerRepository.InsertAsync(customer);
    }

    /// <summary>Updates a customer</summary>
    public virtual async Task UpdateCustomerAsync(Customer customer)
    {
        await _customerRepository.UpdateAsync(customer);
    }

    /// <summary>Inserts a customer password</summary>
    public virtual async Task InsertCustomerPasswordAsync(CustomerPassword customerPassword)
    {
        await _customerPasswordRepository.InsertAsync(customerPassword);
    }

    #endregion

    #region Roles

    /// <summary>Gets a customer role by system name, or null</summary>
    public virtual async Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName)
    {
        if (string.IsNullOrWhiteSpace(systemName))
            return null;

        return await _customerRoleRepository.Table
            .Where(role => role.SystemName == systemName)
            .OrderBy(role => role.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>Inserts a customer role</summary>
    public virtual async Task InsertCustomerRoleAsync(CustomerRole customerRole)
    {
        await _customerRoleRepository.InsertAsync(customerRole);
    }

    /// <summary>Gets the roles of a customer</summary>
    public virtual async Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var query = from role in _customerRoleRepository.Table
                    join mapping in _customerCustomerRoleMappingRepository.Table on role.Id equals mapping.CustomerRoleId
                    where mapping.CustomerId == customer.Id && (showHidden || role.Active)
                    orderby role.Id
                    select role;

        return await query.ToListAsync();
    }

    /// <summary>Adds a customer to a role (once)</summary>
    public virtual async Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping)
    {
        ArgumentNullException.ThrowIfNull(roleMapping);

        // The stub skips the insert when the same customer and role pair already exists.
        // nopCommerce inserts the mapping without this check.
        var exists = await _customerCustomerRoleMappingRepository.Table
            .AnyAsync(mapping => mapping.CustomerId == roleMapping.CustomerId && mapping.CustomerRoleId == roleMapping.CustomerRoleId);
        if (!exists)
            await _customerCustomerRoleMappingRepository.InsertAsync(roleMapping);
    }

    /// <summary>Removes a customer from a role</summary>
    public virtual async Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role)
    {
        ArgumentNullException.ThrowIfNull(customer);
        ArgumentNullException.ThrowIfNull(role);

        await _customerCustomerRoleMappingRepository.DeleteAsync(mapping =>
            mapping.CustomerId == customer.Id && mapping.CustomerRoleId == role.Id);
    }

    /// <summary>Gets a value indicating whether the customer is in the role</summary>
    public virtual async Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // An empty role system name gives false in this stub, unlike nopCommerce, which throws an
        // ArgumentNullException.
        if (string.IsNullOrEmpty(customerRoleSystemName))
            return false;

        return (await GetCustomerRolesAsync(customer, !onlyActiveCustomerRoles))
            .Any(role => role.SystemName == customerRoleSystemName);
    }

    #endregion
}
