// Stand-in for nopCommerce's Nop.Services.Common.GenericAttributeService: attributes in the GenericAttribute table, values kept as invariant-culture text.
using System.ComponentModel;
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Generic attribute service
/// </summary>
public partial class GenericAttributeService : IGenericAttributeService
{
    #region Fields

    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;

    #endregion

    #region Ctor

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    #endregion

    #region Utilities

    /// <summary>Gets the stored attribute of an entity, or null</summary>
    protected virtual async Task<GenericAttribute> GetStoredAttributeAsync(BaseEntity entity, string key, int storeId)
    {
        var keyGroup = entity.GetType().Name;

        return await _genericAttributeRepository.Table
            .Where(attribute => attribute.EntityId == entity.Id && attribute.KeyGroup == keyGroup
                && attribute.Key == key && attribute.StoreId == storeId)
            .OrderBy(attribute => attribute.Id)
            .FirstOrDefaultAsync();
    }

    #endregion

    #region Methods

    /// <summary>Gets the value of an entity's attribute, or the default value when none is stored</summary>
    public virtual async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var attribute = await GetStoredAttributeAsync(entity, key, storeId);
        if (string.IsNullOrEmpty(attribute?.Value))
            return defaultValue;

        var converter = TypeDescriptor.GetConverter(typeof(TPropType));
        try
        {
            return (TPropType)converter.ConvertFromInvariantString(attribute.Value);
        }
        catch (Exception exception) when (exception is FormatException or NotSupportedException or ArgumentException)
        {
            // This stub returns defaultValue when the stored text cannot be converted. nopCommerce
            // converts with CommonHelper.To, which lets the conversion exception reach the caller.
            return defaultValue;
        }
    }

    /// <summary>Saves the value of an entity's attribute; a null or empty value deletes it</summary>
    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentException.ThrowIfNullOrEmpty(key);

        var text = value is null ? null : TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
        var attribute = await GetStoredAttributeAsync(entity, key, storeId);

        if (string.IsNullOrEmpty(text))
        {
            if (attribute is not null)
                await _genericAttributeRepository.DeleteAsync(attribute);

            return;
        }

        if (attribute is null)
        {
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = entity.Id,
                KeyGroup = entity.GetType().Name,
                Key = key,
                Value = text,
                StoreId = storeId,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            });

            return;
        }

        attribute.Value = text;
        attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
        await _genericAttributeRepository.UpdateAsync(attribute);
    }

    #endregion
}
