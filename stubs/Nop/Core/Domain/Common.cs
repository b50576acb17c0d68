// Stand-in for nopCommerce's Nop.Core.Domain.Common: Address, GenericAttribute and AddressSettings, with the columns the plug-in and the stand-in services use.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common;

/// <summary>
/// Represents an address
/// </summary>
public partial class Address : BaseEntity
{
    /// <summary>Gets or sets the first name</summary>
    public string FirstName { get; set; }

    /// <summary>Gets or sets the last name</summary>
    public string LastName { get; set; }

    /// <summary>Gets or sets the email</summary>
    public string Email { get; set; }

    /// <summary>Gets or sets the company</summary>
    public string Company { get; set; }

    /// <summary>Gets or sets the country identifier</summary>
    public int? CountryId { get; set; }

    /// <summary>Gets or sets the city</summary>
    public string City { get; set; }

    /// <summary>Gets or sets the first address line</summary>
    public string Address1 { get; set; }

    /// <summary>Gets or sets the second address line</summary>
    public string Address2 { get; set; }

    /// <summary>Gets or sets the zip / postal code</summary>
    public string ZipPostalCode { get; set; }

    /// <summary>Gets or sets the phone number</summary>
    public string PhoneNumber { get; set; }

    /// <summary>Gets or sets the fax number</summary>
    public string FaxNumber { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }
}

/// <summary>
/// Represents a generic attribute: a value stored for an entity (by key group and key)
/// </summary>
public partial class GenericAttribute : BaseEntity
{
    /// <summary>Gets or sets the entity identifier</summary>
    public int EntityId { get; set; }

    /// <summary>Gets or sets the key group (entity type name)</summary>
    public string KeyGroup { get; set; }

    /// <summary>Gets or sets the key</summary>
    public string Key { get; set; }

    /// <summary>Gets or sets the value</summary>
    public string Value { get; set; }

    /// <summary>Gets or sets the store identifier</summary>
    public int StoreId { get; set; }

    /// <summary>Gets or sets the date of creation or last update</summary>
    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}

/// <summary>
/// Address settings
/// </summary>
public partial class AddressSettings : ISettings
{
    /// <summary>Gets or sets a value indicating whether the second street address line is enabled</summary>
    public bool StreetAddress2Enabled { get; set; } = true;
}
