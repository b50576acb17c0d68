// Stand-in for nopCommerce's Nop.Services.Common.IAddressService: the address calls the plug-in makes.
using Nop.Core.Domain.Common;

namespace Nop.Services.Common;

/// <summary>
/// Address service
/// </summary>
public partial interface IAddressService
{
    /// <summary>Gets an address by identifier, or null</summary>
    Task<Address> GetAddressByIdAsync(int addressId);

    /// <summary>Inserts an address</summary>
    Task InsertAddressAsync(Address address);

    /// <summary>Updates an address</summary>
    Task UpdateAddressAsync(Address address);
}
