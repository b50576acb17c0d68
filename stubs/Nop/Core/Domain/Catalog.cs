// Stand-in for nopCommerce's Nop.Core.Domain.Catalog entities and enums: only the columns the plug-in and the stand-in services use.
using Nop.Core.Domain.Stores;

namespace Nop.Core.Domain.Catalog;

/// <summary>
/// Represents a product
/// </summary>
public partial class Product : BaseEntity, IStoreMappingSupported
{
    /// <summary>Gets or sets the product type identifier</summary>
    public int ProductTypeId { get; set; }

    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the short description</summary>
    public string ShortDescription { get; set; }

    /// <summary>Gets or sets the full description</summary>
    public string FullDescription { get; set; }

    /// <summary>Gets or sets the SKU</summary>
    public string Sku { get; set; }

    /// <summary>Gets or sets the manufacturer part number</summary>
    public string ManufacturerPartNumber { get; set; }

    /// <summary>Gets or sets the GTIN (EAN)</summary>
    public string Gtin { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is visible on its own</summary>
    public bool VisibleIndividually { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is deleted</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is limited to some stores</summary>
    public bool LimitedToStores { get; set; }

    /// <summary>Gets or sets the price</summary>
    public decimal Price { get; set; }

    /// <summary>Gets or sets the old price</summary>
    public decimal OldPrice { get; set; }

    /// <summary>Gets or sets the product cost</summary>
    public decimal ProductCost { get; set; }

    /// <summary>Gets or sets the weight</summary>
    public decimal Weight { get; set; }

    /// <summary>Gets or sets the tax category identifier</summary>
    public int TaxCategoryId { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is tax exempt</summary>
    public bool IsTaxExempt { get; set; }

    /// <summary>Gets or sets a value indicating whether the product is shipped</summary>
    public bool IsShipEnabled { get; set; }

    /// <summary>Gets or sets a value indicating whether the buy button is disabled</summary>
    public bool DisableBuyButton { get; set; }

    /// <summary>Gets or sets the inventory method identifier</summary>
    public int ManageInventoryMethodId { get; set; }

    /// <summary>Gets or sets the stock quantity</summary>
    public int StockQuantity { get; set; }

    /// <summary>Gets or sets the low stock activity identifier</summary>
    public int LowStockActivityId { get; set; }

    /// <summary>Gets or sets the order minimum quantity</summary>
    public int OrderMinimumQuantity { get; set; }

    /// <summary>Gets or sets the order maximum quantity</summary>
    public int OrderMaximumQuantity { get; set; }

    /// <summary>Gets or sets the start of availability</summary>
    public DateTime? AvailableStartDateTimeUtc { get; set; }

    /// <summary>Gets or sets the end of availability</summary>
    public DateTime? AvailableEndDateTimeUtc { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>Gets or sets the date of the last update</summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>Gets or sets the product type</summary>
    public ProductType ProductType
    {
        get => (ProductType)ProductTypeId;
        set => ProductTypeId = (int)value;
    }

    /// <summary>Gets or sets the inventory method</summary>
    public ManageInventoryMethod ManageInventoryMethod
    {
        get => (ManageInventoryMethod)ManageInventoryMethodId;
        set => ManageInventoryMethodId = (int)value;
    }

    /// <summary>Gets or sets the low stock activity</summary>
    public LowStockActivity LowStockActivity
    {
        get => (LowStockActivity)LowStockActivityId;
        set => LowStockActivityId = (int)value;
    }
}

/// <summary>
/// Represents a product type
/// </summary>
public enum ProductType
{
    /// <summary>Simple</summary>
    SimpleProduct = 5,

    /// <summary>Grouped (product with variants)</summary>
    GroupedProduct = 10
}

/// <summary>
/// Represents a method of inventory management
/// </summary>
public enum ManageInventoryMethod
{
    /// <summary>Don't track inventory for product</summary>
    DontManageStock = 0,

    /// <summary>Track inventory for product</summary>
    ManageStock = 1,

    /// <summary>Track inventory for product by product attributes</summary>
    ManageStockByAttributes = 2
}

/// <summary>
/// Represents a low stock activity
/// </summary>
public enum LowStockActivity
{
    /// <summary>Nothing</summary>
    Nothing = 0,

    /// <summary>Disable buy button</summary>
    DisableBuyButton = 1,

    /// <summary>Unpublish</summary>
    Unpublish = 2
}

/// <summary>
/// Represents a product attribute combination
/// </summary>
public partial class ProductAttributeCombination : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the attributes (XML)</summary>
    public string AttributesXml { get; set; }

    /// <summary>Gets or sets the stock quantity</summary>
    public int StockQuantity { get; set; }

    /// <summary>Gets or sets the SKU</summary>
    public string Sku { get; set; }

    /// <summary>Gets or sets the manufacturer part number</summary>
    public string ManufacturerPartNumber { get; set; }

    /// <summary>Gets or sets the GTIN</summary>
    public string Gtin { get; set; }

    /// <summary>Gets or sets the price overriding the product's price</summary>
    public decimal? OverriddenPrice { get; set; }
}

/// <summary>
/// Represents a picture of a product attribute combination
/// </summary>
public partial class ProductAttributeCombinationPicture : BaseEntity
{
    /// <summary>Gets or sets the combination identifier</summary>
    public int ProductAttributeCombinationId { get; set; }

    /// <summary>Gets or sets the picture identifier</summary>
    public int PictureId { get; set; }
}

/// <summary>
/// Represents a product attribute (e.g. "Color")
/// </summary>
public partial class ProductAttribute : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }
}

/// <summary>
/// Represents a product attribute of a product
/// </summary>
public partial class ProductAttributeMapping : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the product attribute identifier</summary>
    public int ProductAttributeId { get; set; }
}

/// <summary>
/// Represents a value of a product attribute mapping (e.g. "Red")
/// </summary>
public partial class ProductAttributeValue : BaseEntity
{
    /// <summary>Gets or sets the product attribute mapping identifier</summary>
    public int ProductAttributeMappingId { get; set; }

    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the price adjustment</summary>
    public decimal PriceAdjustment { get; set; }

    /// <summary>Gets or sets a value indicating whether the price adjustment is a percentage</summary>
    public bool PriceAdjustmentUsePercentage { get; set; }
}

/// <summary>
/// Represents a category
/// </summary>
public partial class Category : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the parent category identifier</summary>
    public int ParentCategoryId { get; set; }

    /// <summary>Gets or sets a value indicating whether the category is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets a value indicating whether the category is deleted</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents a product's assignment to a category
/// </summary>
public partial class ProductCategory : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the category identifier</summary>
    public int CategoryId { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents a manufacturer
/// </summary>
public partial class Manufacturer : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets a value indicating whether the manufacturer is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets a value indicating whether the manufacturer is deleted</summary>
    public bool Deleted { get; set; }
}

/// <summary>
/// Represents a product's assignment to a manufacturer
/// </summary>
public partial class ProductManufacturer : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the manufacturer identifier</summary>
    public int ManufacturerId { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents a specification attribute (e.g. "Material")
/// </summary>
public partial class SpecificationAttribute : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }
}

/// <summary>
/// Represents an option of a specification attribute (e.g. "Cotton")
/// </summary>
public partial class SpecificationAttributeOption : BaseEntity
{
    /// <summary>Gets or sets the specification attribute identifier</summary>
    public int SpecificationAttributeId { get; set; }

    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }
}

/// <summary>
/// Represents a specification attribute value of a product
/// </summary>
public partial class ProductSpecificationAttribute : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the attribute type identifier</summary>
    public int AttributeTypeId { get; set; }

    /// <summary>Gets or sets the specification attribute option identifier</summary>
    public int SpecificationAttributeOptionId { get; set; }

    /// <summary>Gets or sets the custom value (custom text types)</summary>
    public string CustomValue { get; set; }

    /// <summary>Gets or sets the attribute type</summary>
    public SpecificationAttributeType AttributeType
    {
        get => (SpecificationAttributeType)AttributeTypeId;
        set => AttributeTypeId = (int)value;
    }
}

/// <summary>
/// Represents a specification attribute type
/// </summary>
public enum SpecificationAttributeType
{
    /// <summary>Option</summary>
    Option = 0,

    /// <summary>Custom text</summary>
    CustomText = 10,

    /// <summary>Custom HTML text</summary>
    CustomHtmlText = 20
}
