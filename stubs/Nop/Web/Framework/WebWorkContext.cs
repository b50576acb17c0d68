// Stand-in for nopCommerce's Nop.Web.Framework.WebWorkContext: sign-in is not rebuilt, so the current customer is the shop's
// admin customer.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Web.Framework;

/// <summary>
/// Represents the work context of the web application
/// </summary>
public partial class WebWorkContext : IWorkContext
{
    #region Fields

    /// <summary>Email of the admin customer a fresh shop has</summary>
    protected const string AdminEmail = "admin@yourstore.com";

    protected readonly IRepository<Customer> _customerRepository;

    protected Customer _cachedCustomer;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="customerRepository">Customer repository</param>
    public WebWorkContext(IRepository<Customer> customerRepository)
    {
        _customerRepository = customerRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the current customer: the admin customer (email admin@yourstore.com), else the first active customer
    /// </summary>
    /// <returns>The customer, or null when the shop has none</returns>
    public virtual async Task<Customer> GetCurrentCustomerAsync()
    {
        if (_cachedCustomer != null)
            return _cachedCustomer;

        var customers = await _customerRepository.GetAllAsync(query => query
            .Where(customer => !customer.Deleted && (customer.Email == AdminEmail || customer.Active))
            .OrderBy(customer => customer.Email == AdminEmail ? 0 : 1)
            .ThenBy(customer => customer.Id)
            .Take(1));

        _cachedCustomer = customers.FirstOrDefault();

        return _cachedCustomer;
    }

    #endregion
}
