using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Data;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Service for managing Otto order import records.
    /// Follows SRP — handles only database operations for Otto orders and items,
    /// no Otto API communication or nopCommerce order creation logic.
    /// </summary>
    public class OttoOrderService
    {
        protected readonly IRepository<Nop.Core.Domain.Orders.Order> _orderRepository;
        protected readonly IRepository<OttoOrder> _ottoOrderRepository;
        protected readonly IRepository<OttoOrderItem> _ottoOrderItemRepository;

        public OttoOrderService(
            IRepository<Nop.Core.Domain.Orders.Order> orderRepository,
            IRepository<OttoOrder> ottoOrderRepository,
            IRepository<OttoOrderItem> ottoOrderItemRepository)
        {
            _orderRepository = orderRepository;
            _ottoOrderRepository = ottoOrderRepository;
            _ottoOrderItemRepository = ottoOrderItemRepository;
        }

        #region OttoOrder — read

        /// <summary>
        /// Loads a single Otto order record by primary key.
        /// </summary>
        public virtual async Task<OttoOrder> GetByIdAsync(int id)
        {
            return id > 0
                ? await _ottoOrderRepository.GetByIdAsync(id, null, useShortTermCache: false)
                : null;
        }

        /// <summary>
        /// Loads multiple Otto order records by their primary keys.
        /// </summary>
        public virtual async Task<IList<OttoOrder>> GetByIdsAsync(IList<int> ids)
        {
            if (ids == null || !ids.Any())
                return new List<OttoOrder>();

            var distinctIds = ids.Distinct().ToArray();
            return await _ottoOrderRepository.Table
                .Where(x => distinctIds.Contains(x.Id))
                .ToListAsync();
        }

        /// <summary>
        /// Loads an Otto order record by Otto's SalesOrderId.
        /// </summary>
        public virtual async Task<OttoOrder> GetBySalesOrderIdAsync(string salesOrderId)
        {
            if (string.IsNullOrWhiteSpace(salesOrderId))
                return null;

            salesOrderId = salesOrderId.Trim();
            return await _ottoOrderRepository.Table.FirstOrDefaultAsync(x => x.SalesOrderId == salesOrderId);
        }

        /// <summary>
        /// Loads many Otto order records keyed by Otto SalesOrderId.
        /// Runs in chunks of 500 ids.
        /// </summary>
        public virtual async Task<IDictionary<string, OttoOrder>> GetBySalesOrderIdsAsync(IList<string> salesOrderIds)
        {
            var result = new Dictionary<string, OttoOrder>(StringComparer.InvariantCultureIgnoreCase);
            var distinctIds = (salesOrderIds ?? Array.Empty<string>())
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => id.Trim())
                .Distinct()
                .ToArray();

            foreach (var chunk in distinctIds.Chunk(500))
            {
                var orders = await _ottoOrderRepository.Table
                    .Where(x => chunk.Contains(x.SalesOrderId))
                    .ToListAsync();

                foreach (var order in orders)
                    result.TryAdd(order.SalesOrderId, order);
            }

            return result;
        }

        /// <summary>
        /// Loads the Otto order record linked to a nopCommerce order.
        /// </summary>
        public virtual async Task<OttoOrder> GetByOrderIdAsync(int orderId)
        {
            if (orderId <= 0)
                return null;

            return await _ottoOrderRepository.Table.FirstOrDefaultAsync(x => x.OrderId == orderId);
        }

        #endregion

        #region OttoOrder — write

        /// <summary>
        /// Inserts a new OttoOrder record.
        /// </summary>
        public virtual async Task InsertAsync(OttoOrder record)
        {
            await _ottoOrderRepository.InsertAsync(record, false);
        }

        /// <summary>
        /// Updates an existing OttoOrder record.
        /// </summary>
        public virtual async Task UpdateAsync(OttoOrder record)
        {
            record.UpdatedOnUtc = DateTime.UtcNow;
            await _ottoOrderRepository.UpdateAsync(record, false);
        }

        /// <summary>
        /// Deletes an OttoOrder record and its associated OttoOrderItem child records.
        /// </summary>
        public virtual async Task DeleteAsync(OttoOrder record)
        {
            await _ottoOrderItemRepository.DeleteAsync(x => x.OttoOrderId == record.Id);
            await _ottoOrderRepository.DeleteAsync(record, false);
        }

        #endregion

        #region OttoOrder — queries

        #nullable enable
        /// <summary>
        /// Searches Otto order records with optional filters and pagination.
        /// </summary>
        public virtual async Task<IPagedList<OttoOrder>> SearchAsync(
            int? accountId = null,
            int? importStatusId = null,
            int? shipmentStatusId = null,
            string? searchText = null,
            int? orderId = null,
            DateTime? orderedFromUtc = null,
            DateTime? orderedToUtc = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue)
        {
            var query = _ottoOrderRepository.Table;

            if (accountId.HasValue)
                query = query.Where(x => x.AccountId == accountId.Value);

            if (importStatusId.HasValue)
                query = query.Where(x => x.ImportStatusId == importStatusId.Value);

            if (shipmentStatusId.HasValue)
                query = query.Where(x => x.ShipmentStatusId == shipmentStatusId.Value);

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                var text = searchText.Trim();
                query = query.Where(x =>
                    x.OrderNumber.Contains(text) ||
                    x.SalesOrderId.Contains(text));
            }

            if (orderId.HasValue)
                query = query.Where(x => x.OrderId == orderId.Value);

            if (orderedFromUtc.HasValue)
                query = query.Where(x => x.OrderDateUtc >= orderedFromUtc.Value);

            if (orderedToUtc.HasValue)
                query = query.Where(x => x.OrderDateUtc <= orderedToUtc.Value);

            query = query.OrderByDescending(x => x.OrderDateUtc).ThenByDescending(x => x.Id);

            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        /// <summary>
        /// Returns Otto orders that should be shipped next for one account.
        /// </summary>
        public virtual async Task<IList<OttoOrder>> GetOrdersForShipmentAsync(int accountId, DateTime utcNow, int maxCount)
        {
            var query = _ottoOrderRepository.Table
                .Where(x =>
                    x.AccountId == accountId &&
                    x.OrderId > 0 &&
                    (x.ShipmentStatusId == (int)OttoShipmentStatus.ReadyForShipment ||
                    (x.ShipmentStatusId == (int)OttoShipmentStatus.ReconcileRequired &&
                        (x.NextShipmentAttemptOnUtc == null ||
                        x.NextShipmentAttemptOnUtc <= utcNow))))
                .OrderBy(x => x.Id)
                .Take(maxCount);

            return await query.ToListAsync();
        }

        /// <summary>
        /// Returns Otto orders whose shipment or remote state is still open and whose last reconciliation
        /// is old enough to retry or missing entirely.
        /// </summary>
        public virtual async Task<IList<OttoOrder>> GetOrdersToReconcileAsync(
            int accountId,
            DateTime checkedBeforeUtc,
            int maxCount)
        {
            var openStatuses = new[]
            {
                OttoOrderDefaults.Statuses.NotProcessed,
                OttoOrderDefaults.Statuses.PartlySent,
                OttoOrderDefaults.Statuses.PartlyCancelled
            };

            var openShipmentStatusIds = new[]
            {
                (int)OttoShipmentStatus.None,
                (int)OttoShipmentStatus.ReconcileRequired,
                (int)OttoShipmentStatus.ReadyForShipment
            };

            var query = _ottoOrderRepository.Table
                .Where(x =>
                    x.AccountId == accountId &&
                    x.OrderId > 0 &&
                    x.ImportStatusId == (int)OttoOrderImportStatus.Imported &&
                    (openShipmentStatusIds.Contains(x.ShipmentStatusId) ||
                    openStatuses.Contains(x.OttoStatus)) &&
                    (x.LastCheckedUtc == null || x.LastCheckedUtc < checkedBeforeUtc))
                .OrderBy(x => x.LastCheckedUtc)
                .ThenBy(x => x.Id)
                .Take(maxCount);

            return await query.ToListAsync();
        }

        /// <summary>
        /// Returns imported Otto order records whose nopCommerce order reached a terminal state
        /// while OttoOrder still contains raw buyer or shipping data.
        /// </summary>
        public virtual async Task<IList<OttoOrder>> GetOrdersForPiiCleanupAsync(
            DateTime updatedBeforeUtc,
            int maxCount)
        {
            var query = from ottoOrder in _ottoOrderRepository.Table
                        join order in _orderRepository.Table on ottoOrder.OrderId equals order.Id
                        where ottoOrder.OrderId > 0 &&
                            ottoOrder.PiiDeletedOnUtc == null &&
                            (ottoOrder.LastModifiedUtc ?? ottoOrder.CreatedOnUtc) < updatedBeforeUtc &&
                            (order.OrderStatusId == (int)OrderStatus.Complete ||
                                order.OrderStatusId == (int)OrderStatus.Cancelled ||
                                order.ShippingStatusId == (int)ShippingStatus.Shipped ||
                                order.ShippingStatusId == (int)ShippingStatus.Delivered)
                        select new
                        {
                            record = ottoOrder,
                            order
                        };

            return await query
                .OrderBy(x => x.record.Id)
                .Select(x => x.record)
                .Take(maxCount)
                .ToListAsync();
        }

        #endregion

        #region OttoOrderItem

        /// <summary>
        /// Gets all line items for an Otto order, ordered by insertion sequence.
        /// </summary>
        public virtual async Task<IList<OttoOrderItem>> GetItemsAsync(int ottoOrderRecordId)
        {
            return await _ottoOrderItemRepository.Table
                .Where(x => x.OttoOrderId == ottoOrderRecordId)
                .OrderBy(x => x.Id)
                .ToListAsync();
        }

        /// <summary>
        /// Inserts a new OttoOrderItem record.
        /// </summary>
        public virtual async Task InsertItemAsync(OttoOrderItem item)
        {
            await _ottoOrderItemRepository.InsertAsync(item, false);
        }

        /// <summary>
        /// Updates an existing OttoOrderItem record.
        /// </summary>
        public virtual async Task UpdateItemAsync(OttoOrderItem item)
        {
            await _ottoOrderItemRepository.UpdateAsync(item, false);
        }
        #nullable restore
        #endregion
    }
}
