// Stand-in for nopCommerce's Nop.Services.Common.AddressService: addresses in the Address table.
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Address service
/// </summary>
public partial class AddressService : IAddressService
{
    #region Fields

    protected readonly IRepository<Address> _addressRepository;

    #endregion

    #region Ctor

    public AddressService(IRepository<Address> addressRepository)
    {
        _addressRepository = addressRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets an address by identifier, or null</summary>
    public virtual async Task<Address> GetAddressByIdAsync(int addressId)
    {
        return addressId > 0 ? await _addressRepository.GetByIdAsync(addressId) : null;
    }

    /// <summary>Inserts an address; a missing creation date is set to now</summary>
    public virtual async Task InsertAddressAsync(Address address)
    {
        ArgumentNullException.ThrowIfNull(address);

        if (address.CreatedOnUtc == default)
            address.CreatedOnUtc = DateTime.UtcNow;

        await _addressRepository.InsertAsync(address);
    }

    /// <summary>Updates an address</summary>
    public virtual async Task UpdateAddressAsync(Address address)
    {
        await _addressRepository.UpdateAsync(address);
    }

    #endregion
}
