/*
 * Builds the paged admin list of an account's Otto rows. It narrows one query step by step by
 * status, shop category and search text, then orders and pages it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public partial class OttoProductService
    {
        public async Task<IPagedList<OttoProduct>> GetProductsAsync(int accountId, int? statusId,
            int? categoryId, string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _ottoProductRepository.Table.Where(product => product.AccountId == accountId);
            if (statusId.HasValue)
                query = query.Where(product => product.StatusId == statusId.Value);
            if (categoryId.HasValue)
            {
                // This stays an unexecuted query, so the category check runs inside the same
                // database query.
                var productCategories = _productCategoryRepository.Table.Where(productCategory => productCategory.CategoryId == categoryId.Value);
                query = query.Where(product => productCategories.Any(productCategory => productCategory.ProductId == product.ProductId));
            }
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                searchText = searchText.Trim();
                var products = _productRepository.Table.Where(
                    product => product.Name.Contains(searchText));
                // A row matches on its own SKU, EAN or MOIN, or when its shop product name
                // contains the text.
                query = query.Where(product => product.Sku.Contains(searchText) || product.Ean.Contains(searchText) || product.Moin.Contains(searchText)
                    || products.Any(shopProduct => shopProduct.Id == product.ProductId));
            }
            // Ordering by product, then by combination, keeps page boundaries stable between
            // requests.
            query = query.OrderBy(product => product.ProductId).ThenBy(product => product.CombinationId);
            // With the default page size, all matching rows come back in one page.
            return await query.ToPagedListAsync(pageIndex, pageSize);
        }
    }
}
