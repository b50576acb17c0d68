/*
 * Provides the building blocks the Otto order import uses to turn a partner order into nopCommerce
 * data. It finds or registers the Otto customer by e-mail, including password and roles, and
 * converts an Otto address into an unsaved Address. It checks or creates placeholder products,
 * chooses the order language, and inserts or updates the OttoOrder tracking record. Customers,
 * roles and tracking records are written here; addresses and placeholder products are only
 * returned for the caller to save.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Imports incoming Otto partner orders into nopCommerce.
/// Includes storefront customer and address preparation.
/// </summary>
public partial class OttoManager
{
    #region Customer and address

    /// <summary>
    /// Finds the Otto checkout customer by e-mail address or creates a new one.
    /// </summary>
    protected virtual async Task<Customer> GetOrCreateCustomerAsync(string email, int storeId)
    {
        // The e-mail is trimmed first, so the lookup and a newly created customer both use the
        // same form.
        email = email.Trim();

        var customer = await _customerService.GetCustomerByEmailAsync(email);
        if (customer != null)
        {
            // An existing customer who is not an Otto customer is never reused; the import stops
            // with an error instead of attaching the order to a storefront account.
            if (!await IsOttoCustomerAsync(customer))
                throw new NopException($"A storefront customer with the e-mail address '{email}' already exists ({nameof(Customer)} #{customer.Id}). The order could not be assigned to this customer.");

            // A soft-deleted Otto customer is restored and reused rather than being created again
            // under the same e-mail address.
            if (customer.Deleted)
            {
                customer.Deleted = false;
                await _customerService.UpdateCustomerAsync(customer);
            }

            return customer;
        }

        var now = DateTime.UtcNow;

        customer = new Customer
        {
            CustomerGuid = Guid.NewGuid(),
            Email = email,
            Username = email,
            VendorId = 0,
            AdminComment = "Created by the Otto marketplace connection",
            IsTaxExempt = false,
            Active = true,
            CreatedOnUtc = now,
            LastActivityDateUtc = now,
            RegisteredInStoreId = storeId
        };

        await _customerService.InsertCustomerAsync(customer);

        // The random 12-digit password is never returned or sent; it only gives the account a
        // credential in the store's configured password format.
        var password = CommonHelper.GenerateRandomDigitCode(12);
        var customerPassword = new CustomerPassword
        {
            CustomerId = customer.Id,
            PasswordFormat = _customerSettings.DefaultPasswordFormat,
            CreatedOnUtc = now
        };

        // Hashed passwords get a fresh salt, which is stored alongside the hash using the
        // configured hash algorithm.
        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                customerPassword.Password = password;
                break;
            case PasswordFormat.Encrypted:
                customerPassword.Password = _encryptionService.EncryptText(password);
                break;
            case PasswordFormat.Hashed:
                var saltKey = _encryptionService.CreateSaltKey(5);
                customerPassword.PasswordSalt = saltKey;
                customerPassword.Password = _encryptionService.CreatePasswordHash(password, saltKey, _customerSettings.HashedPasswordFormat);
                break;
        }

        await _customerService.InsertCustomerPasswordAsync(customerPassword);

        // The Registered role is required; if it is missing, the import stops here.
        var registeredRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName)
            ?? throw new NopException("A default supplier role could not be found.");

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = registeredRole.Id });

        // Any Guests role mapping is removed, so the customer ends up in Registered plus the Otto
        // role.
        var guestsRole = (await _customerService.GetCustomerRolesAsync(customer, false)).FirstOrDefault(role => role.SystemName == NopCustomerDefaults.GuestsRoleName);
        if (guestsRole != null)
            await _customerService.RemoveCustomerRoleMappingAsync(customer, guestsRole);

        // The Otto customer role is created as a system role the first time a customer needs it,
        // and is reused after that.
        var ottoRole = await _customerService.GetCustomerRoleBySystemNameAsync(OttoDefaults.CustomerRoleSystemName);
        if (ottoRole == null)
        {
            ottoRole = new CustomerRole
            {
                Name = OttoDefaults.CustomerRoleName,
                Active = true,
                IsSystemRole = true,
                SystemName = OttoDefaults.CustomerRoleSystemName
            };

            await _customerService.InsertCustomerRoleAsync(ottoRole);
        }

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = ottoRole.Id });

        return customer;
    }

    /// <summary>
    /// Builds an unsaved nopCommerce address from a partner order address.
    /// </summary>
    protected virtual async Task<Address> PrepareAddressAsync(OrderAddress address, string email)
    {
        //OTTO sends three-letter codes; the fallback is Germany's three-letter code
        var countryCode = string.IsNullOrWhiteSpace(address.CountryCode) ? "DEU" : address.CountryCode.Trim();
        // The country must exist in nopCommerce under its three-letter code, otherwise the order
        // cannot get an address.
        var country = await _countryService.GetCountryByThreeLetterIsoCodeAsync(countryCode)
            ?? throw new NopException($"The country with the ISO code '{countryCode}' could not be found in nopCommerce. Enable it under Configuration -> Countries.");

        var firstName = address.FirstName?.Trim() ?? string.Empty;
        var lastName = address.LastName?.Trim() ?? string.Empty;

        //otto delivers street and house number as separate fields; nopCommerce uses a single Address1 field
        var address1 = $"{address.Street?.Trim()} {address.HouseNumber?.Trim()}".Trim();
        var address2 = address.Addition?.Trim();
        // When the store hides Address2, the address addition is appended to Address1 so it is not
        // lost. For example, "Hauptstr." with "5" and "Hinterhaus" becomes "Hauptstr. 5
        // Hinterhaus".
        if (!_addressSettings.StreetAddress2Enabled && !string.IsNullOrEmpty(address2))
        {
            address1 = $"{address1} {address2}".Trim();
            address2 = null;
        }

        // The address is not saved here. Names are limited to 400 characters, and for a COMPANY
        // salutation the full name is also used as the company name.
        return new Address
        {
            FirstName = CommonHelper.EnsureMaximumLength(firstName, 400),
            LastName = CommonHelper.EnsureMaximumLength(lastName, 400),
            Email = email,
            Company = string.Equals(address.Salutation, "COMPANY", StringComparison.InvariantCultureIgnoreCase) ? $"{firstName} {lastName}".Trim() : null,
            CountryId = country.Id,
            City = address.City?.Trim(),
            Address1 = address1,
            Address2 = address2,
            ZipPostalCode = address.ZipCode?.Trim(),
            PhoneNumber = address.PhoneNumber?.Trim(),
            CreatedOnUtc = DateTime.UtcNow
        };
    }

    #endregion

    #region Product

    /// <summary>
    /// Indicates whether a catalog product may be used within an Otto order at all.
    /// </summary>
    protected static bool IsValidOrderProduct(Product product)
    {
        // Only simple products that are not deleted qualify; a null product is rejected.
        return product != null && !product.Deleted && product.ProductType == ProductType.SimpleProduct;
    }

    /// <summary>
    /// Creates an unpublished placeholder product for an Otto item that cannot be resolved to a catalog product.
    /// </summary>
    protected static Product CreateUnpublishedProduct(string sku, string name, decimal price)
    {
        var now = DateTime.UtcNow;

        // The product is returned without being saved. It stays out of the storefront and does not
        // manage stock, so ordering it never changes inventory.
        return new Product
        {
            ProductType = ProductType.SimpleProduct,
            VisibleIndividually = true,
            Sku = CommonHelper.EnsureMaximumLength(sku, 400),
            Name = CommonHelper.EnsureMaximumLength(name, 400),
            Published = false,
            Price = price,
            OrderMinimumQuantity = 1,
            OrderMaximumQuantity = 10000,
            LowStockActivity = LowStockActivity.Nothing,
            ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
            IsShipEnabled = true,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };
    }

    #endregion

    #region Language and order record

    /// <summary>
    /// Determines the language in which the order is created; order notification e-mails are sent in that language.
    /// </summary>
    protected virtual async Task<Language> GetOrderLanguageAsync(int storeId)
    {
        // Uses the languages limited to the store; if none exist, it falls back to all published
        // languages.
        var languages = await _languageService.GetAllLanguagesAsync(false, storeId);
        if (languages.Count == 0)
            languages = await _languageService.GetAllLanguagesAsync(false, 0);

        // A German culture such as "de-DE" is preferred, then the first available language. If no
        // language exists at all, an exception is thrown.
        return languages.FirstOrDefault(language => language.LanguageCulture?.StartsWith("de", StringComparison.InvariantCultureIgnoreCase) ?? false)
            ?? languages.FirstOrDefault()
            ?? throw new NopException("No published language exists in nopCommerce.");
    }

    /// <summary>
    /// Inserts or updates the Otto order record matching the marketplace model.
    /// </summary>
    protected virtual async Task<OttoOrder> SaveOrderRecordAsync(OttoAccount account, OttoOrder record, PartnerOrder partnerOrder, OttoOrderImportStatus importStatus,
        int orderId = 0, OttoShipmentStatus shipmentStatus = OttoShipmentStatus.None, string note = null)
    {
        var now = DateTime.UtcNow;
        var isNew = record == null;

        // A new record is tied to the account and the trimmed sales order id. Both stay fixed when
        // an existing record is updated later.
        record ??= new OttoOrder
        {
            AccountId = account.Id,
            SalesOrderId = partnerOrder.SalesOrderId.Trim(),
            CreatedOnUtc = now
        };

        record.StoreId = account.StoreId;
        // Every call overwrites OrderId, ShipmentStatus and LastError. A call that omits orderId
        // therefore sets the link to 0, and a null note clears the previous error.
        record.OrderId = orderId;
        record.OrderNumber = CommonHelper.EnsureMaximumLength(partnerOrder.OrderNumber, 20);
        record.PaymentMethod = CommonHelper.EnsureMaximumLength(partnerOrder.Payment?.PaymentMethod, 50);
        var items = partnerOrder.PositionItems ?? [];
        // The Otto status is computed from the fulfillment statuses of all positions; a missing
        // list is treated as empty.
        record.OttoStatus = ComputeOttoStatus(items.Select(item => item.FulfillmentStatus).ToList());
        record.OrderDateUtc = OttoHttpClient.ParseDate(partnerOrder.OrderDate);
        // If Otto's last-modified date cannot be parsed, the previous value is kept, because
        // RetryImportAsync relies on it to move the cursor back.
        record.LastModifiedUtc = OttoHttpClient.ParseDate(partnerOrder.LastModifiedDate) ?? record.LastModifiedUtc;
        record.LastCheckedUtc = now;
        record.ImportStatus = importStatus;
        record.ShipmentStatus = shipmentStatus;
        record.LastError = CommonHelper.EnsureMaximumLength(note, 4000);
        record.UpdatedOnUtc = now;

        if (isNew)
            await _ottoOrderService.InsertAsync(record);
        else
            await _ottoOrderService.UpdateAsync(record);

        return record;
    }

    #endregion
}
