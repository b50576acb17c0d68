// Stand-in for nopCommerce's Nop.Web.Framework.Models.BaseNopModel and BaseNopEntityModel: the base records of admin models.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents the base model
/// </summary>
public partial record BaseNopModel;

/// <summary>
/// Represents the base model of an entity
/// </summary>
public partial record BaseNopEntityModel : BaseNopModel
{
    /// <summary>Gets or sets the entity identifier</summary>
    public virtual int Id { get; set; }
}
