// Stand-in for nopCommerce's Nop.Services.Common.IGenericAttributeService: key/value attributes stored against any entity (key group = the entity's class name).
using Nop.Core;

namespace Nop.Services.Common;

/// <summary>
/// Generic attribute service
/// </summary>
public partial interface IGenericAttributeService
{
    /// <summary>Gets the value of an entity's attribute, or the default value when none is stored</summary>
    /// <param name="entity">Entity</param>
    /// <param name="key">Key</param>
    /// <param name="storeId">Store identifier; 0 for all stores</param>
    /// <param name="defaultValue">Value returned when the attribute is missing</param>
    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);

    /// <summary>Saves the value of an entity's attribute; a null or empty value deletes it</summary>
    /// <param name="entity">Entity</param>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="storeId">Store identifier; 0 for all stores</param>
    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
}
