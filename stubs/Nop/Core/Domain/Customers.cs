// Stand-in for nopCommerce's Nop.Core.Domain.Customers entities, enums and CustomerSettings: only what the plug-in and the stand-in services use.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Customers;

/// <summary>
/// Represents a customer
/// </summary>
public partial class Customer : BaseEntity
{
    /// <summary>Gets or sets the customer GUID</summary>
    public Guid CustomerGuid { get; set; }

    /// <summary>Gets or sets the username</summary>
    public string Username { get; set; }

    /// <summary>Gets or sets the email</summary>
    public string Email { get; set; }

    /// <summary>Gets or sets the admin comment</summary>
    public string AdminComment { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer is tax exempt</summary>
    public bool IsTaxExempt { get; set; }

    /// <summary>Gets or sets the vendor identifier</summary>
    public int VendorId { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer is active</summary>
    public bool Active { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer is deleted</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer is a system account</summary>
    public bool IsSystemAccount { get; set; }

    /// <summary>Gets or sets the system name (system accounts)</summary>
    public string SystemName { get; set; }

    /// <summary>Gets or sets the store identifier in which the customer registered</summary>
    public int RegisteredInStoreId { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>Gets or sets the date of the last activity</summary>
    public DateTime LastActivityDateUtc { get; set; }
}

/// <summary>
/// Represents a customer role
/// </summary>
public partial class CustomerRole : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets a value indicating whether the role is active</summary>
    public bool Active { get; set; }

    /// <summary>Gets or sets a value indicating whether the role is a system role</summary>
    public bool IsSystemRole { get; set; }

    /// <summary>Gets or sets the system name</summary>
    public string SystemName { get; set; }
}

/// <summary>
/// Represents a customer's membership in a role
/// </summary>
public partial class CustomerCustomerRoleMapping : BaseEntity
{
    /// <summary>Gets or sets the customer identifier</summary>
    public int CustomerId { get; set; }

    /// <summary>Gets or sets the customer role identifier</summary>
    public int CustomerRoleId { get; set; }
}

/// <summary>
/// Represents a customer password
/// </summary>
public partial class CustomerPassword : BaseEntity
{
    /// <summary>Gets or sets the customer identifier</summary>
    public int CustomerId { get; set; }

    /// <summary>Gets or sets the password</summary>
    public string Password { get; set; }

    /// <summary>Gets or sets the password format identifier</summary>
    public int PasswordFormatId { get; set; }

    /// <summary>Gets or sets the password salt</summary>
    public string PasswordSalt { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>Gets or sets the password format</summary>
    public PasswordFormat PasswordFormat
    {
        get => (PasswordFormat)PasswordFormatId;
        set => PasswordFormatId = (int)value;
    }
}

/// <summary>
/// Represents a password format
/// </summary>
public enum PasswordFormat
{
    /// <summary>Clear</summary>
    Clear = 0,

    /// <summary>Hashed</summary>
    Hashed = 1,

    /// <summary>Encrypted</summary>
    Encrypted = 2
}

/// <summary>
/// Customer settings
/// </summary>
public partial class CustomerSettings : ISettings
{
    /// <summary>Gets or sets the default password format</summary>
    public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Hashed;

    /// <summary>Gets or sets the hash algorithm of hashed passwords</summary>
    public string HashedPasswordFormat { get; set; } = "SHA512";
}

/// <summary>
/// Customer-related default values
/// </summary>
public static partial class NopCustomerDefaults
{
    /// <summary>Gets the system name of the registered customers role</summary>
    public static string RegisteredRoleName => "Registered";

    /// <summary>Gets the system name of the guests role</summary>
    public static string GuestsRoleName => "Guests";
}
