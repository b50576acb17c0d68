// Stand-in for nopCommerce's Nop.Services.Media.IPictureService: a product's pictures and a picture's URL.
using Nop.Core.Domain.Media;

namespace Nop.Services.Media;

/// <summary>
/// Picture service
/// </summary>
public partial interface IPictureService
{
    /// <summary>Gets the pictures of a product in display order</summary>
    /// <param name="productId">Product identifier</param>
    /// <param name="recordsToReturn">Number of pictures to return; 0 for all</param>
    Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);

    /// <summary>Gets the URL of a picture</summary>
    /// <param name="pictureId">Picture identifier</param>
    /// <param name="targetSize">Size in pixels; 0 for the original</param>
    /// <param name="showDefaultPicture">Whether to return the default picture's URL when the picture is missing</param>
    /// <param name="storeLocation">Store location URL ending with "/"; null for a root-relative URL</param>
    Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null);
}
