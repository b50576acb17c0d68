// Stand-in for nopCommerce's Nop.Core.IWorkContext: the current customer (implemented by the host stand-in).
using Nop.Core.Domain.Customers;

namespace Nop.Core;

/// <summary>
/// Represents the work context
/// </summary>
public partial interface IWorkContext
{
    /// <summary>Gets the current customer</summary>
    Task<Customer> GetCurrentCustomerAsync();
}
