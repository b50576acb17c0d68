// Stand-in for nopCommerce's Nop.Core.Domain.Media: Picture and ProductPicture, with the columns the stand-in picture service uses.
namespace Nop.Core.Domain.Media;

/// <summary>
/// Represents a picture
/// </summary>
public partial class Picture : BaseEntity
{
    /// <summary>Gets or sets the MIME type</summary>
    public string MimeType { get; set; }

    /// <summary>Gets or sets the SEO friendly file name</summary>
    public string SeoFilename { get; set; }
}

/// <summary>
/// Represents a product's picture
/// </summary>
public partial class ProductPicture : BaseEntity
{
    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the picture identifier</summary>
    public int PictureId { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}
