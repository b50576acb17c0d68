/*
 * Empty search and paged-list records carrying AccountModel rows for the admin account listing.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

public record AccountSearchModel : BaseSearchModel
{
}

public record AccountListModel : BasePagedListModel<AccountModel>
{
}
