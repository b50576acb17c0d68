// Stand-in for nopCommerce's Nop.Services.Media.PictureService: pictures from the Picture table; the URL is the picture's file name under "images/thumbs/" ({id:0000000}_{seo name}[_{size}].{extension}).
using LinqToDB;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

/// <summary>
/// Picture service
/// </summary>
public partial class PictureService : IPictureService
{
    #region Fields

    protected readonly IRepository<Picture> _pictureRepository;
    protected readonly IRepository<ProductPicture> _productPictureRepository;

    #endregion

    #region Ctor

    public PictureService(IRepository<Picture> pictureRepository,
        IRepository<ProductPicture> productPictureRepository)
    {
        _pictureRepository = pictureRepository;
        _productPictureRepository = productPictureRepository;
    }

    #endregion

    #region Utilities

    /// <summary>Gets the file extension of a MIME type</summary>
    protected static string GetFileExtension(string mimeType)
    {
        return mimeType?.Trim().ToLowerInvariant() switch
        {
            "image/png" => "png",
            "image/gif" => "gif",
            "image/webp" => "webp",
            "image/svg+xml" => "svg",
            "image/bmp" => "bmp",
            _ => "jpeg"
        };
    }

    #endregion

    #region Methods

    /// <summary>Gets the pictures of a product in display order</summary>
    public virtual async Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0)
    {
        if (productId <= 0)
            return new List<Picture>();

        var query = from productPicture in _productPictureRepository.Table
                    join picture in _pictureRepository.Table on productPicture.PictureId equals picture.Id
                    where productPicture.ProductId == productId
                    orderby productPicture.DisplayOrder, productPicture.Id
                    select picture;

        if (recordsToReturn > 0)
            query = query.Take(recordsToReturn);

        return await query.ToListAsync();
    }

    /// <summary>Gets the URL of a picture</summary>
    public virtual async Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null)
    {
        var location = string.IsNullOrEmpty(storeLocation) ? "/" : storeLocation.TrimEnd('/') + "/";
        var picture = pictureId > 0 ? await _pictureRepository.GetByIdAsync(pictureId) : null;

        // A missing picture here always gives the plain default-image path and ignores targetSize,
        // unlike nopCommerce, which returns its default picture resized to the requested size.
        if (picture is null)
            return showDefaultPicture ? $"{location}images/default-image.png" : string.Empty;

        var seoName = string.IsNullOrWhiteSpace(picture.SeoFilename) ? string.Empty : $"_{picture.SeoFilename.Trim()}";
        var size = targetSize > 0 ? $"_{targetSize}" : string.Empty;

        // This stub only builds the path and never writes a thumbnail file, unlike nopCommerce,
        // which creates the resized thumb on disk when it is missing.
        return $"{location}images/thumbs/{picture.Id:0000000}{seoName}{size}.{GetFileExtension(picture.MimeType)}";
    }

    #endregion
}
