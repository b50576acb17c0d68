/*
 * Manages OTTO marketplace accounts through nopCommerce repositories: it lists them sorted,
 * inserts them, updates them with a timestamp, and deletes an account together with its products,
 * category maps, orders and order items. Two static helpers decide whether an account has usable
 * credentials and which scopes it uses. GetAllAccountsAsync relies on HasCredentials to filter
 * active accounts. Deletion order matters: order items are removed by order id before the orders
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Provides CRUD operations for OTTO marketplace accounts.
/// </summary>
public class OttoAccountService
{
    protected readonly IRepository<OttoAccount> _accountRepository;
    protected readonly IRepository<OttoCategoryMap> _categoryMapRepository;
    protected readonly IRepository<OttoProduct> _productRepository;
    protected readonly IRepository<OttoOrder> _orderRepository;
    protected readonly IRepository<OttoOrderItem> _orderItemRepository;

    public OttoAccountService(
        IRepository<OttoAccount> accountRepository,
        IRepository<OttoCategoryMap> categoryMapRepository,
        IRepository<OttoProduct> productRepository,
        IRepository<OttoOrder> orderRepository,
        IRepository<OttoOrderItem> orderItemRepository)
    {
        _accountRepository = accountRepository;
        _categoryMapRepository = categoryMapRepository;
        _productRepository = productRepository;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
    }

    /// <summary>
    /// Checks whether an account has both required OAuth credentials.
    /// </summary>
    public static bool HasCredentials(OttoAccount account)
    {
        // A null account returns false, and a whitespace-only id or secret counts as missing.
        return account != null
            && !string.IsNullOrWhiteSpace(account.ClientId)
            && !string.IsNullOrWhiteSpace(account.ClientSecret);
    }

    /// <summary>
    /// Returns account scopes with a safe fallback.
    /// </summary>
    public static string GetScopes(OttoAccount account)
    {
        // A null account or blank Scopes falls back to OttoDefaults.DefaultScopes; otherwise the
        // value is trimmed, so " orders " becomes "orders".
        if (!string.IsNullOrWhiteSpace(account?.Scopes))
            return account.Scopes.Trim();

        return OttoDefaults.DefaultScopes;
    }

    /// <summary>
    /// Gets all accounts.
    /// </summary>
    public virtual async Task<IList<OttoAccount>> GetAllAccountsAsync(bool activeOnly = false)
    {
        // Sorting runs in the query by DisplayOrder, then Name, then Id, so ties get a stable
        // order; the activeOnly filter then runs in memory on the loaded list.
        var accounts = await _accountRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Name).ThenBy(a => a.Id).ToListAsync();

        return activeOnly
            ? accounts.Where(account => account.Active && HasCredentials(account)).ToList()
            : accounts;
    }

    /// <summary>
    /// Gets an account by identifier.
    /// </summary>
    public virtual async Task<OttoAccount> GetAccountByIdAsync(int accountId)
    {
        // Ids of zero or below return null without querying.
        return accountId <= 0 ? null : await _accountRepository.GetByIdAsync(accountId);
    }

    /// <summary>
    /// Inserts a new account.
    /// </summary>
    public virtual async Task InsertAccountAsync(OttoAccount account)
    {
        await _accountRepository.InsertAsync(account);
    }

    /// <summary>
    /// Updates an existing account.
    /// </summary>
    public virtual async Task UpdateAccountAsync(OttoAccount account)
    {
        // Only updates set this timestamp; InsertAccountAsync leaves it as given.
        account.UpdatedOnUtc = DateTime.UtcNow;
        await _accountRepository.UpdateAsync(account);
    }

    /// <summary>
    /// Deletes an account and all its OTTO persistence rows.
    /// </summary>
    public virtual async Task DeleteAccountAsync(OttoAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        var accountId = account.Id;

        await _productRepository.DeleteAsync(product => product.AccountId == accountId);
        await _categoryMapRepository.DeleteAsync(map => map.AccountId == accountId);

        // Order ids must be read before orders are deleted, because items are matched only by
        // OttoOrderId.
        var orderIds = await _orderRepository.Table
            .Where(order => order.AccountId == accountId)
            .Select(order => order.Id)
            .ToListAsync();

        // Ids go in batches of 1000 to bound each Contains list; 2500 orders give deletes of 1000,
        // 1000 and 500, and no orders means no item deletes.
        foreach (var chunk in orderIds.Chunk(1000))
            await _orderItemRepository.DeleteAsync(item => chunk.Contains(item.OttoOrderId));

        await _orderRepository.DeleteAsync(order => order.AccountId == accountId);
        // The account row goes last, after every row carrying its AccountId.
        await _accountRepository.DeleteAsync(account);
    }
}
