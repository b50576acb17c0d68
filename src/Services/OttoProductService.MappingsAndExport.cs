using MelveVo.Plugin.Marketplace.Otto.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Represents Otto product service
    /// </summary>
    public partial class OttoProductService
    {
        #region Util

        protected async Task<IDictionary<int, OttoCategoryMap>> GetCachedMappingsAsync(int accountId)
        {
            if (_mapsByAccount.TryGetValue(accountId, out var mapping))
                return mapping;

            var query = _categoryMapRepository.Table.Where(map => map.AccountId == accountId);
            var items = await query.ToListAsync();
            var result = items.GroupBy(map => map.CategoryId).ToDictionary(group => group.Key, group => group.First());
            _mapsByAccount[accountId] = result;

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets Otto product
        /// </summary>
        /// <param name="accountId">The Otto account id</param>
        /// <param name="productId">The product id</param>
        /// <param name="combinationId">The product attribute combination id</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<OttoProduct> GetProductAsync(int accountId, int productId, int combinationId = 0)
        {
            return await _ottoProductRepository.Table
                .FirstOrDefaultAsync(product => product.AccountId == accountId &&
                    product.ProductId == productId &&
                    product.CombinationId == combinationId);
        }

        /// <summary>
        /// Gets products to export
        /// </summary>
        /// <param name="accountId">The Otto account id to get the products for</param>
        /// <param name="maxCount">The maximum products count to export</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<IList<OttoProduct>> GetProductsToExportAsync(int accountId, int maxCount)
        {
            var listedStatusIds = GetListedStatusIds();

            var query =
                from ottoProduct in _ottoProductRepository.Table
                join product in _productRepository.Table on ottoProduct.ProductId equals product.Id
                where
                    ottoProduct.AccountId == accountId &&
                    listedStatusIds.Contains(ottoProduct.StatusId) &&
                    ottoProduct.ProcessId == null &&
                    (ottoProduct.SubmittedOnUtc == default || product.UpdatedOnUtc > ottoProduct.SubmittedOnUtc)
                orderby ottoProduct.ProductId, ottoProduct.Id
                select ottoProduct;

            return await query.Take(maxCount).ToListAsync();
        }

        #endregion
    }
}
