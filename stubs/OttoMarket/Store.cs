// Stand-in for the OTTO Market partner API: the in-memory state of one environment (live or sandbox) and its rules.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml;

namespace OttoMarket;

/// <summary>Status code and JSON body of an answer</summary>
public record Reply(int Status, object Body);

/// <summary>State of one partner: products, update tasks, orders, shipments</summary>
public class PartnerState
{
    /// <summary>Partner</summary>
    public SeedPartner Partner { get; init; }

    /// <summary>Variations by SKU</summary>
    public Dictionary<string, Variation> Products { get; } = new(StringComparer.Ordinal);

    /// <summary>Update tasks by process id</summary>
    public Dictionary<string, UpdateTask> Tasks { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Orders in creation order</summary>
    public List<Order> Orders { get; } = [];

    /// <summary>Shipments</summary>
    public List<Shipment> Shipments { get; } = [];
}

/// <summary>One environment of the OTTO Market API (live or sandbox) with its partners' state</summary>
public class World
{
    #region Fields

    /// <summary>All carriers the shipment endpoint accepts</summary>
    protected static readonly string[] _carriers =
    [
        "DHL", "DPD", "UPS", "HERMES", "GENERIC", "UNKNOWN_CARRIER", "NOT_DEFINED", "DBSCHENKER", "BLUEYONDER", "DMY",
        "DORNIER", "DSV", "EFW", "FALKEN", "FIEGE", "FRACHTWERK", "GEODIS", "GEFCO", "GLS", "GO", "HERMESHACKS",
        "HUPIETZSCH", "IEX", "INTERVAL", "KUEHNENAGEL", "LAUSTERER", "LUMEGA", "LUEKKING", "MENLOGISTICS", "MILKRUN",
        "MPH", "ONLOGISTICS", "POST2GO", "RHENUS", "SAEBEN", "SCHENKER", "STAEDELE", "TOPMIX24", "TRANSLEMANKO",
        "TRANSLINGO", "TRANSMEXX", "TRAUBE", "TREUHANDFS", "TNT", "WERNERCO", "WIDMANN", "WITRON", "WISAG",
    ];

    /// <summary>Parcel carriers: a tracking number is required</summary>
    protected static readonly string[] _parcelCarriers = ["DHL", "DPD", "UPS", "HERMES", "GLS"];

    /// <summary>Carriers of return labels</summary>
    protected static readonly string[] _returnCarriers = ["DHL", "DPD", "UPS"];

    /// <summary>VAT codes and their rates</summary>
    protected static readonly Dictionary<string, decimal> _vatRates = new() { ["TAX_FULL"] = 19m, ["TAX_REDUCED"] = 7m, ["TAX_NULL"] = 0m };

    /// <summary>Page size of the shipping profiles; small, so that paging by continuation id is used</summary>
    public const int ShippingProfilesPageSize = 2;

    /// <summary>Time after which a pending update task is done</summary>
    public static readonly TimeSpan TaskDuration = TimeSpan.FromSeconds(1);

    /// <summary>Time after which an update task is forgotten (404)</summary>
    public static readonly TimeSpan TaskRetention = TimeSpan.FromHours(24);

    protected readonly Seed _seed;
    protected readonly byte[] _key;
    protected readonly Dictionary<string, PartnerState> _states;

    #endregion

    #region Ctor

    /// <summary>Creates the environment from the seed</summary>
    /// <param name="seed">Seed data</param>
    /// <param name="sandbox">Whether this is the sandbox</param>
    public World(Seed seed, bool sandbox)
    {
        _seed = seed;
        _key = Encoding.UTF8.GetBytes(seed.TokenSigningKey ?? "otto-market-stand-in");
        Sandbox = sandbox;
        _states = seed.Partners.ToDictionary(partner => partner.PartnerId, partner => new PartnerState { Partner = partner });
    }

    #endregion

    #region Properties

    /// <summary>Whether this is the sandbox</summary>
    public bool Sandbox { get; }

    /// <summary>Path prefix of the environment: "" (live) or "/sandbox"</summary>
    public string Prefix => Sandbox ? "/sandbox" : string.Empty;

    /// <summary>Lock of the whole environment</summary>
    public object Sync { get; } = new();

    #endregion

    #region Utilities

    /// <summary>Formats a date as ISO 8601 UTC with milliseconds</summary>
    public static string Fmt(DateTime value) => value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    /// <summary>Parses an ISO 8601 date (no offset = UTC); null when empty or wrong</summary>
    public static DateTime? ParseDate(string value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date.UtcDateTime : null;

    /// <summary>Error envelope {errors:[...]}</summary>
    public static Reply Err(int status, string title, string detail, string code = null, string path = null) =>
        new(status, new { errors = new[] { new ApiError { Title = title, Detail = detail, Code = code, Path = path } } });

    /// <summary>String member of a JSON object; null when missing or not a string</summary>
    protected static string Str(JsonNode node, string name) =>
        (node as JsonObject)?[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    /// <summary>Number of a JSON value (number or numeric string); null otherwise</summary>
    protected static decimal? Dec(JsonNode node)
    {
        if (node is not JsonValue value)
            return null;
        if (value.TryGetValue<decimal>(out var number))
            return number;

        return value.TryGetValue<string>(out var text) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number)
            ? number : null;
    }

    /// <summary>Random upper-case text</summary>
    protected static string RandomCode(int length) =>
        new(Enumerable.Range(0, length).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());

    /// <summary>Page query values with limits</summary>
    protected static (int Page, int Limit, Reply Error) Paging(string page, string limit, int defaultLimit, int maxLimit)
    {
        var p = 0;
        var l = defaultLimit;
        if (!string.IsNullOrEmpty(page) && (!int.TryParse(page, out p) || p < 0))
            return (0, 0, Err(400, "Bad Request", "page must be a number >= 0", "INVALID_PAGE", "page"));
        if (!string.IsNullOrEmpty(limit) && (!int.TryParse(limit, out l) || l < 1 || l > maxLimit))
            return (0, 0, Err(400, "Bad Request", $"limit must be a number from 1 to {maxLimit}", "INVALID_LIMIT", "limit"));

        return (p, l, null);
    }

    /// <summary>Links of a page: self, and next when more items follow</summary>
    protected static List<Link> PageLinks(string path, int page, int limit, int total, string extraQuery = "")
    {
        var links = new List<Link> { new("self", $"{path}?page={page}&limit={limit}{extraQuery}") };
        if ((long)(page + 1) * limit < total)
            links.Add(new("next", $"{path}?page={page + 1}&limit={limit}{extraQuery}"));

        return links;
    }

    /// <summary>Gets the partner state of the authorization header's bearer token; null when not valid here</summary>
    public PartnerState Authenticate(string authorization)
    {
        if (authorization is null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;

        var payload = Jwt.Read(authorization[7..].Trim(), _key);
        if (payload is null || Str(payload, "aud") != (Sandbox ? "sandbox" : "live"))
            return null;

        return _states.GetValueOrDefault(Str(payload, "partner_id") ?? string.Empty);
    }

    /// <summary>Completes due tasks and forgets old ones</summary>
    public void Tick(PartnerState state)
    {
        var now = DateTime.UtcNow;
        foreach (var task in state.Tasks.Values.Where(task => task.CreatedUtc < now - TaskRetention).ToList())
            state.Tasks.Remove(task.Id);

        foreach (var task in state.Tasks.Values.Where(task => !task.Done && task.CreatedUtc <= now - TaskDuration).OrderBy(task => task.CreatedUtc).ToList())
            Complete(state, task);
    }

    /// <summary>Completes a task after all earlier pending ones, so changes apply in the order they were posted</summary>
    protected static void Complete(PartnerState state, UpdateTask task)
    {
        foreach (var earlier in state.Tasks.Values.Where(item => !item.Done && item.CreatedUtc <= task.CreatedUtc).OrderBy(item => item.CreatedUtc).ToList())
        {
            earlier.Apply(earlier);
            earlier.Done = true;
        }
    }

    /// <summary>Creates a pending update task and answers 202 with its progress</summary>
    protected Reply StartTask(PartnerState state, Action<UpdateTask> apply)
    {
        var task = new UpdateTask { Id = Guid.NewGuid().ToString(), CreatedUtc = DateTime.UtcNow, Apply = apply };
        state.Tasks[task.Id] = task;

        return new(202, TaskJson(task));
    }

    /// <summary>Progress of a task</summary>
    protected object TaskJson(UpdateTask task)
    {
        var self = $"{Prefix}/v1/update-tasks/{task.Id}";

        return new
        {
            state = task.Done ? "done" : "pending",
            pingAfter = Fmt(task.Done ? DateTime.UtcNow : task.CreatedUtc + TaskDuration),
            succeeded = task.Done ? task.Succeeded : (int?)null,
            failed = task.Done ? task.Failures.Count : (int?)null,
            unchanged = task.Done ? task.Unchanged : (int?)null,
            links = new List<Link> { new("self", self), new("failed", $"{self}/failed") }
        };
    }

    /// <summary>Sets the marketplace status of a variation</summary>
    protected static void SetStatus(Variation variation, string status)
    {
        variation.Status = status;
        variation.LastModified = DateTime.UtcNow;
    }

    /// <summary>Marketplace status of a variation</summary>
    protected static object StatusJson(Variation variation) => new
    {
        sku = variation.Sku,
        status = variation.Status,
        moin = variation.Moin,
        lastModified = Fmt(variation.LastModified),
        links = variation.Moin is null ? new List<Link>() : [new("marketplace", $"https://www.otto.de/p/{variation.Moin}")],
        errors = variation.Errors,
        information = new List<StatusMessage>()
    };

    /// <summary>Checks a posted variation against the seed: SKU, EAN, category, brand, attributes, pricing</summary>
    protected List<TaskError> CheckVariation(JsonObject item)
    {
        var errors = new List<TaskError>();
        var sku = Str(item, "sku");
        if (string.IsNullOrWhiteSpace(sku) || sku.Length > 50)
            errors.Add(new("SKU_INVALID", "The sku is required and has at most 50 characters.", "$.sku"));
        if (string.IsNullOrWhiteSpace(Str(item, "productReference")))
            errors.Add(new("PRODUCT_REFERENCE_MISSING", "The productReference is required.", "$.productReference"));

        var ean = Str(item, "ean");
        if (!string.IsNullOrEmpty(ean) && !Regex.IsMatch(ean, @"^(\d{8}|\d{13})$"))
            errors.Add(new("EAN_INVALID", $"The EAN '{ean}' must have 8 or 13 digits.", "$.ean"));

        if (item["productDescription"] is not JsonObject description)
        {
            errors.Add(new("PRODUCT_DESCRIPTION_MISSING", "The productDescription is required.", "$.productDescription"));
            return errors;
        }

        var category = Str(description, "category");
        // Categories, like brands and shipping profiles, come only from the seed, so a category or
        // brand of the real catalog that the seed lacks is refused here as unknown.
        var group = _seed.CategoryGroups.FirstOrDefault(item => item.Categories.Contains(category ?? string.Empty, StringComparer.OrdinalIgnoreCase));
        if (group is null)
            errors.Add(new("CATEGORY_UNKNOWN", $"The category '{category}' is unknown.", "$.productDescription.category"));

        var brandId = Str(description, "brandId");
        var brand = _seed.Brands.FirstOrDefault(item => string.Equals(item.Id, brandId, StringComparison.OrdinalIgnoreCase));
        if (brand is null)
            errors.Add(new("BRAND_UNKNOWN", $"The brand id '{brandId}' is unknown.", "$.productDescription.brandId"));
        else if (!brand.Usable)
            errors.Add(new("BRAND_NOT_USABLE", $"The brand '{brand.Name}' may not be used for products.", "$.productDescription.brandId"));

        var attributes = (description["attributes"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(attribute => (Name: Str(attribute, "name"), Values: (attribute["values"] as JsonArray ?? []).Select(value => value?.ToString()).Where(value => !string.IsNullOrWhiteSpace(value)).ToList(),
                Additional: attribute["additional"] is JsonValue flag && flag.TryGetValue<bool>(out var additional) && additional))
            .ToList();

        if (group is not null)
        {
            foreach (var definition in group.Attributes.Where(definition => definition.Relevance == "REQUIRED"))
            {
                if (!attributes.Any(attribute => string.Equals(attribute.Name, definition.Name, StringComparison.OrdinalIgnoreCase) && attribute.Values.Any()))
                    errors.Add(new("ATTRIBUTE_MISSING", $"The required attribute '{definition.Name}' of the category group '{group.Name}' is missing.",
                        $"$.productDescription.attributes[?(@.name=='{definition.Name}')]"));
            }

            foreach (var attribute in attributes)
            {
                var path = $"$.productDescription.attributes[?(@.name=='{attribute.Name}')]";
                var definition = group.Attributes.FirstOrDefault(definition => string.Equals(definition.Name, attribute.Name, StringComparison.OrdinalIgnoreCase));
                if (definition is null)
                {
                    if (!attribute.Additional)
                        errors.Add(new("ATTRIBUTE_UNKNOWN", $"The attribute '{attribute.Name}' is not defined for the category group '{group.Name}' and is not marked additional.", path));
                    continue;
                }

                if (definition.MultiValue != true && attribute.Values.Count > 1)
                    errors.Add(new("ATTRIBUTE_NOT_MULTI_VALUE", $"The attribute '{attribute.Name}' takes one value only.", path));

                foreach (var value in attribute.Values.Where(value => definition.AllowedValues?.Any() == true
                    && !definition.AllowedValues.Contains(value, StringComparer.OrdinalIgnoreCase)))
                    errors.Add(new("ATTRIBUTE_VALUE_NOT_ALLOWED", $"The value '{value}' is not allowed for the attribute '{attribute.Name}'.", path));
            }
        }

        var pricing = item["pricing"] as JsonObject;
        var amount = Dec(pricing?["standardPrice"]?["amount"]);
        if (amount is not > 0 || Str(pricing?["standardPrice"], "currency") != "EUR")
            errors.Add(new("PRICE_INVALID", "The standard price needs an amount above 0 in EUR.", "$.pricing.standardPrice"));
        if (!_vatRates.ContainsKey(Str(pricing, "vat") ?? string.Empty))
            errors.Add(new("VAT_INVALID", "The vat must be TAX_FULL, TAX_REDUCED or TAX_NULL.", "$.pricing.vat"));

        return errors;
    }

    /// <summary>Multi-status answer: 200 when all entries are accepted, 207 otherwise</summary>
    protected static Reply MultiStatus(object results, List<ApiError> errors, string message = null) =>
        new(errors.Any() ? 207 : 200, new { message, results, errors = errors.Any() ? errors : null });

    #endregion

    #region Authentication

    /// <summary>OAuth2 client-credentials grant</summary>
    public Reply IssueToken(string grantType, string clientId, string clientSecret, string scope)
    {
        if (grantType != "client_credentials")
            return new(400, new { error = "unsupported_grant_type", error_description = "Only grant_type=client_credentials is supported." });

        var partner = _seed.Partners.FirstOrDefault(item => item.ClientId == clientId
            && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(item.ClientSecret), Encoding.UTF8.GetBytes(clientSecret ?? string.Empty)));
        if (partner is null)
            return new(401, new { error = "invalid_client", error_description = "Client authentication failed." });

        var requested = (scope ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
        if (!requested.Any())
            requested = partner.Scopes;
        var refused = requested.Except(partner.Scopes).ToList();
        if (refused.Any())
            return new(400, new { error = "invalid_scope", error_description = $"Scope not granted to this client: {string.Join(" ", refused)}" });

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var granted = string.Join(" ", requested);
        var token = Jwt.Create(new JsonObject
        {
            ["iss"] = "otto-market-stand-in",
            ["sub"] = partner.ClientId,
            ["aud"] = Sandbox ? "sandbox" : "live",
            ["partner_id"] = partner.PartnerId,
            ["partner_name"] = partner.PartnerName,
            ["scope"] = granted,
            ["iat"] = now,
            ["exp"] = now + _seed.TokenLifetimeSeconds,
            ["jti"] = Guid.NewGuid().ToString()
        }, _key);

        return new(200, new { access_token = token, token_type = "Bearer", expires_in = _seed.TokenLifetimeSeconds, scope = granted });
    }

    #endregion

    #region Products

    /// <summary>POST products: stores new SKUs as PENDING and starts the update task that checks and applies them</summary>
    public Reply PostProducts(PartnerState state, JsonNode body)
    {
        if (body is not JsonArray list || list.Count == 0)
            return Err(400, "Bad Request", "A non-empty list of product variations is expected.", "INVALID_BODY");

        var posted = list.Select((item, index) => (Index: index, Item: item as JsonObject, Sku: Str(item, "sku"))).ToList();
        foreach (var entry in posted.Where(entry => !string.IsNullOrWhiteSpace(entry.Sku) && !state.Products.ContainsKey(entry.Sku)))
            state.Products[entry.Sku] = new Variation { Sku = entry.Sku, Data = (JsonObject)entry.Item.DeepClone(), LastModified = DateTime.UtcNow };

        return StartTask(state, task =>
        {
            var seen = new HashSet<string>();
            foreach (var (index, item, sku) in posted)
            {
                var key = string.IsNullOrWhiteSpace(sku) ? $"[{index}]" : sku;
                var errors = item is null ? [new("INVALID_VARIATION", "The variation is not an object.", $"$[{index}]")] : CheckVariation(item);
                if (!seen.Add(key))
                    errors.Add(new("SKU_DUPLICATE", $"The sku '{sku}' occurs more than once in the request.", "$.sku"));

                var variation = state.Products.GetValueOrDefault(sku ?? string.Empty);
                if (errors.Any())
                {
                    task.Failures[key] = errors;
                    if (variation is { Valid: false })
                    {
                        variation.Errors = errors.Select(error => new StatusMessage { Code = error.Code, Title = error.Title, Reasons = [error.JsonPath] }).ToList();
                        SetStatus(variation, "REJECTED");
                    }
                    continue;
                }

                if (variation.Valid && JsonNode.DeepEquals(variation.Data, item))
                {
                    task.Unchanged++;
                    continue;
                }

                variation.Data = (JsonObject)item.DeepClone();
                variation.Valid = true;
                variation.Errors = [];
                variation.Moin ??= "S0" + RandomCode(12);
                SetStatus(variation, variation.Active ? "ONLINE" : "INACTIVE");
                task.Succeeded++;
            }
        });
    }

    /// <summary>POST prices: update task applying standard prices of accepted SKUs</summary>
    public Reply PostPrices(PartnerState state, JsonNode body)
    {
        if (body is not JsonArray list || list.Count == 0)
            return Err(400, "Bad Request", "A non-empty list of prices is expected.", "INVALID_BODY");

        var posted = list.Select(item => item?.DeepClone()).ToList();

        return StartTask(state, task =>
        {
            foreach (var (item, index) in posted.Select((item, index) => (item, index)))
            {
                var sku = Str(item, "sku");
                var amount = Dec(item?["standardPrice"]?["amount"]);
                var currency = Str(item?["standardPrice"], "currency");
                var variation = state.Products.GetValueOrDefault(sku ?? string.Empty);
                var errors = new List<TaskError>();
                if (variation is not { Valid: true })
                    errors.Add(new("SKU_UNKNOWN", $"The sku '{sku}' has no accepted product.", "$.sku"));
                if (amount is not > 0)
                    errors.Add(new("PRICE_INVALID", "The amount must be above 0.", "$.standardPrice.amount"));
                if (currency != "EUR")
                    errors.Add(new("CURRENCY_INVALID", "The currency must be EUR.", "$.standardPrice.currency"));
                if (errors.Any())
                {
                    task.Failures[string.IsNullOrWhiteSpace(sku) ? $"[{index}]" : sku] = errors;
                    continue;
                }

                if (variation.Data["pricing"] is not JsonObject pricing)
                    variation.Data["pricing"] = pricing = [];
                if (Dec(pricing["standardPrice"]?["amount"]) == amount && Str(pricing["standardPrice"], "currency") == currency)
                {
                    task.Unchanged++;
                    continue;
                }

                pricing["standardPrice"] = new JsonObject { ["amount"] = amount, ["currency"] = currency };
                variation.LastModified = DateTime.UtcNow;
                task.Succeeded++;
            }
        });
    }

    /// <summary>POST active status: update task switching SKUs on (ONLINE) or off (INACTIVE)</summary>
    public Reply PostActiveStatus(PartnerState state, JsonNode body)
    {
        if ((body as JsonObject)?["status"] is not JsonArray list || list.Count == 0)
            return Err(400, "Bad Request", "A body {status:[{sku, active}]} with at least one entry is expected.", "INVALID_BODY");

        var posted = list.Select(item => item?.DeepClone()).ToList();

        return StartTask(state, task =>
        {
            foreach (var (item, index) in posted.Select((item, index) => (item, index)))
            {
                var sku = Str(item, "sku");
                var variation = state.Products.GetValueOrDefault(sku ?? string.Empty);
                var flag = (item as JsonObject)?["active"] is JsonValue value && value.TryGetValue<bool>(out var active) ? active : (bool?)null;
                var key = string.IsNullOrWhiteSpace(sku) ? $"[{index}]" : sku;
                if (variation is null)
                {
                    task.Failures[key] = [new("SKU_UNKNOWN", $"The sku '{sku}' is unknown.", "$.sku")];
                    continue;
                }
                if (flag is null)
                {
                    task.Failures[key] = [new("ACTIVE_MISSING", "active must be true or false.", "$.active")];
                    continue;
                }
                if (variation.Active == flag.Value)
                {
                    task.Unchanged++;
                    continue;
                }

                variation.Active = flag.Value;
                if (variation.Valid)
                    SetStatus(variation, variation.Active ? "ONLINE" : "INACTIVE");
                task.Succeeded++;
            }
        });
    }

    /// <summary>GET update task: a pending task is done when read</summary>
    public Reply GetTask(PartnerState state, string processId, bool failed)
    {
        if (!state.Tasks.TryGetValue(processId, out var task))
            return Err(404, "Not Found", $"The update task '{processId}' is unknown.", "PROCESS_NOT_FOUND");

        // Here a read completes this task and every earlier pending one at once, so a poll always
        // sees "done". The real service finishes tasks on its own schedule, and a poll can still
        // find them pending.
        Complete(state, task);

        if (!failed)
            return new(200, TaskJson(task));

        return new(200, new { results = task.Failures.Select(failure => new { variation = failure.Key, errors = failure.Value }).ToList() });
    }

    /// <summary>GET products: the partner's variations, paged</summary>
    public Reply GetProducts(PartnerState state, string sku, string page, string limit)
    {
        var (p, l, error) = Paging(page, limit, 100, 100);
        if (error is not null)
            return error;

        var items = state.Products.Values.Where(item => sku is null || item.Sku == sku).OrderBy(item => item.Sku, StringComparer.Ordinal).ToList();

        return new(200, new
        {
            productVariations = items.Skip(p * l).Take(l).Select(item => item.Data).ToList(),
            links = PageLinks($"{Prefix}/v1/products", p, l, items.Count)
        });
    }

    /// <summary>GET marketplace status of one SKU (404 when unknown)</summary>
    public Reply GetMarketplaceStatus(PartnerState state, string sku) =>
        state.Products.TryGetValue(sku, out var variation)
            ? new(200, StatusJson(variation))
            : Err(404, "Not Found", $"The sku '{sku}' is unknown.", "SKU_NOT_FOUND");

    /// <summary>GET marketplace statuses changed since fromDate, paged</summary>
    public Reply GetMarketplaceStatusList(PartnerState state, string fromDate, string page, string limit)
    {
        var (p, l, error) = Paging(page, limit, 100, 1000);
        if (error is not null)
            return error;

        DateTime? from = null;
        if (!string.IsNullOrEmpty(fromDate) && (from = ParseDate(fromDate)) is null)
            return Err(400, "Bad Request", $"fromDate '{fromDate}' is not an ISO 8601 date.", "INVALID_DATE", "fromDate");

        var items = state.Products.Values.Where(item => from is null || item.LastModified >= from)
            .OrderBy(item => item.LastModified).ThenBy(item => item.Sku, StringComparer.Ordinal).ToList();
        var query = from is null ? string.Empty : $"&fromDate={Uri.EscapeDataString(fromDate)}";

        return new(200, new
        {
            marketPlaceStatus = items.Skip(p * l).Take(l).Select(StatusJson).ToList(),
            links = PageLinks($"{Prefix}/v1/products/marketplace-status", p, l, items.Count, query)
        });
    }

    #endregion

    #region Inventory

    /// <summary>POST quantities: per-SKU result, 207 when some are refused</summary>
    public Reply PostQuantities(PartnerState state, JsonNode body)
    {
        if (body is not JsonArray list || list.Count == 0)
            return Err(400, "Bad Request", "A non-empty list of quantities is expected.", "INVALID_BODY");

        var results = new List<object>();
        var errors = new List<ApiError>();
        foreach (var (item, index) in list.Select((item, index) => (item, index)))
        {
            var sku = Str(item, "sku");
            var quantity = Dec((item as JsonObject)?["quantity"]);
            if (sku is null || !state.Products.TryGetValue(sku, out var variation))
                errors.Add(new ApiError { Path = $"[{index}].sku", Code = "SKU_NOT_FOUND", Title = "Unknown sku", Detail = $"The sku '{sku}' is unknown." });
            else if (quantity is not >= 0 and <= 9999 || quantity != Math.Floor(quantity.Value))
                errors.Add(new ApiError { Path = $"[{index}].quantity", Code = "QUANTITY_INVALID", Title = "Invalid quantity", Detail = $"The quantity of sku '{sku}' must be a whole number from 0 to 9999." });
            else
            {
                variation.Quantity = (long)quantity.Value;
                results.Add(new { sku, quantity = variation.Quantity, lastModified = Fmt(DateTime.UtcNow) });
            }
        }

        return MultiStatus(results, errors);
    }

    /// <summary>POST delivery information: per-SKU result, 207 when some are refused</summary>
    public Reply PostDeliveryInformation(PartnerState state, JsonNode body)
    {
        if (body is not JsonArray list || list.Count == 0)
            return Err(400, "Bad Request", "A non-empty list of delivery information is expected.", "INVALID_BODY");

        var results = new List<object>();
        var errors = new List<ApiError>();
        foreach (var (item, index) in list.Select((item, index) => (item, index)))
        {
            var sku = Str(item, "sku");
            var profileId = Str(item, "shippingProfileId");
            var processingTime = Str(item, "processingTime");
            TimeSpan? duration = null;
            try { duration = processingTime is null ? null : XmlConvert.ToTimeSpan(processingTime); } catch (FormatException) { }

            if (sku is null || !state.Products.TryGetValue(sku, out var variation))
                errors.Add(new ApiError { Path = $"[{index}].sku", Code = "SKU_NOT_FOUND", Title = "Unknown sku", Detail = $"The sku '{sku}' is unknown." });
            else if (!_seed.ShippingProfiles.Any(profile => profile.ShippingProfileId == profileId))
                errors.Add(new ApiError { Path = $"[{index}].shippingProfileId", Code = "SHIPPING_PROFILE_NOT_FOUND", Title = "Unknown shipping profile", Detail = $"The shipping profile '{profileId}' of sku '{sku}' is unknown." });
            else if (duration is null || duration < TimeSpan.FromDays(1) || duration > TimeSpan.FromDays(99))
                errors.Add(new ApiError { Path = $"[{index}].processingTime", Code = "PROCESSING_TIME_INVALID", Title = "Invalid processing time", Detail = $"The processing time '{processingTime}' of sku '{sku}' must be an ISO 8601 duration from P1D to P99D." });
            else
            {
                variation.ShippingProfileId = profileId;
                variation.ProcessingTime = processingTime;
                results.Add(new { sku, shippingProfileId = profileId, processingTime });
            }
        }

        return MultiStatus(results, errors, $"{results.Count} of {list.Count} delivery information entries accepted.");
    }

    #endregion

    #region Orders

    /// <summary>POST test orders (sandbox only): one order of up to three listed products in stock</summary>
    public Reply CreateTestOrder(PartnerState state)
    {
        if (!Sandbox)
            return Err(403, "Forbidden", "Test orders can be created in the sandbox only.", "SANDBOX_ONLY");

        var listed = state.Products.Values.Where(item => item.Valid && item.Active && item.Status == "ONLINE" && item.Quantity > 0).ToList();
        if (!listed.Any())
            return Err(400, "Bad Request", "A test order needs at least one ONLINE, active product with a quantity above 0.", "NO_LISTED_PRODUCT");

        var now = DateTime.UtcNow;
        var customer = _seed.TestCustomers.Count > 0 ? _seed.TestCustomers[RandomNumberGenerator.GetInt32(_seed.TestCustomers.Count)] : new OrderAddress { CountryCode = "DEU" };
        var order = new Order
        {
            Seq = state.Orders.Count + 1,
            SalesOrderId = Guid.NewGuid().ToString(),
            OrderNumber = RandomCode(10),
            OrderDateUtc = now,
            OrderDate = Fmt(now),
            Payment = new JsonObject { ["paymentMethod"] = "PREPAYMENT" },
            DeliveryAddress = customer,
            InvoiceAddress = customer
        };

        foreach (var variation in listed.OrderBy(_ => RandomNumberGenerator.GetInt32(1000)).Take(3))
        {
            variation.Quantity--;
            var data = variation.Data;
            var price = Dec(data["pricing"]?["standardPrice"]?["amount"]) ?? 0m;
            var group = _seed.CategoryGroups.FirstOrDefault(item => item.Categories.Contains(Str(data["productDescription"], "category") ?? string.Empty, StringComparer.OrdinalIgnoreCase));
            var dimensions = new JsonArray();
            foreach (var attribute in (data["productDescription"]?["attributes"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(attribute => group?.VariationThemes.Contains(Str(attribute, "name")) == true))
                dimensions.Add(new JsonObject { ["type"] = Str(attribute, "name"), ["displayName"] = Str(attribute, "name"), ["value"] = attribute["values"]?[0]?.ToString() });
            var days = variation.ProcessingTime is null ? 3 : (int)XmlConvert.ToTimeSpan(variation.ProcessingTime).TotalDays;

            order.PositionItems.Add(new PositionItem
            {
                PositionItemId = Guid.NewGuid().ToString(),
                FulfillmentStatus = "PROCESSABLE",
                ProcessableDate = Fmt(now),
                ExpectedDeliveryDate = Fmt(now.Date.AddDays(days + 2)),
                ItemValueGrossPrice = new(price, "EUR"),
                ItemValueReducedGrossPrice = new(price, "EUR"),
                Product = new JsonObject
                {
                    ["sku"] = variation.Sku,
                    ["articleNumber"] = variation.Moin,
                    ["ean"] = Str(data, "ean"),
                    ["productTitle"] = Str(data["productDescription"], "productLine") ?? variation.Sku,
                    ["shopUrl"] = $"https://www.otto.de/p/{variation.Moin}",
                    ["vatRate"] = _vatRates.GetValueOrDefault(Str(data["pricing"], "vat") ?? string.Empty, 19m),
                    ["dimensions"] = dimensions
                }
            });
        }

        order.InitialDeliveryFees.Add(new("DELIVERY_FEE_STANDARD", new(4.95m, "EUR"), 19m, order.PositionItems.Select(item => item.PositionItemId).ToList()));
        order.Links.Add(new("self", $"{Prefix}/v5/orders/{order.SalesOrderId}"));
        Touch(order, now);
        state.Orders.Add(order);

        return new(201, new { resources = new[] { order } });
    }

    /// <summary>Marks an order as changed</summary>
    protected static void Touch(Order order, DateTime now)
    {
        order.LastModifiedUtc = now;
        order.LastModifiedDate = Fmt(now);
        order.OrderLifecycleInformation = new JsonObject { ["lifecycleChangeDate"] = Fmt(now) };
    }

    /// <summary>GET orders by filter or cursor; the "next" link carries nextcursor</summary>
    public Reply GetOrders(PartnerState state, string fromDate, string fromOrderDate, string fulfillmentStatus, string limit, string nextCursor)
    {
        var (_, l, error) = Paging(null, limit, 128, 128);
        if (error is not null)
            return error;

        long after = 0;
        if (!string.IsNullOrEmpty(nextCursor))
        {
            try
            {
                var cursor = JsonNode.Parse(Jwt.Decode(nextCursor));
                (fromDate, fromOrderDate, fulfillmentStatus, after) = (Str(cursor, "fromDate"), Str(cursor, "fromOrderDate"), Str(cursor, "fulfillmentStatus"), cursor!["after"]!.GetValue<long>());
            }
            catch (Exception exception) when (exception is FormatException or JsonException or InvalidOperationException or NullReferenceException)
            {
                return Err(400, "Bad Request", "The nextcursor is not valid.", "INVALID_CURSOR", "nextcursor");
            }
        }

        DateTime? changedFrom = null, orderedFrom = null;
        if (!string.IsNullOrEmpty(fromDate) && (changedFrom = ParseDate(fromDate)) is null)
            return Err(400, "Bad Request", $"fromDate '{fromDate}' is not an ISO 8601 date.", "INVALID_DATE", "fromDate");
        if (!string.IsNullOrEmpty(fromOrderDate) && (orderedFrom = ParseDate(fromOrderDate)) is null)
            return Err(400, "Bad Request", $"fromOrderDate '{fromOrderDate}' is not an ISO 8601 date.", "INVALID_DATE", "fromOrderDate");

        var matching = state.Orders.Where(order => order.Seq > after
            && (changedFrom is null || order.LastModifiedUtc >= changedFrom)
            && (orderedFrom is null || order.OrderDateUtc >= orderedFrom)
            && (string.IsNullOrEmpty(fulfillmentStatus) || order.PositionItems.Any(item => item.FulfillmentStatus == fulfillmentStatus)))
            .OrderBy(order => order.Seq).ToList();
        var page = matching.Take(l).ToList();

        var links = new List<Link>();
        if (matching.Count > page.Count)
        {
            var cursor = new JsonObject { ["fromDate"] = fromDate, ["fromOrderDate"] = fromOrderDate, ["fulfillmentStatus"] = fulfillmentStatus, ["after"] = page[^1].Seq };
            links.Add(new("next", $"{Prefix}/v5/orders?nextcursor={Jwt.Encode(Encoding.UTF8.GetBytes(cursor.ToJsonString()))}&limit={l}"));
        }

        return new(200, new { resources = page, links });
    }

    /// <summary>GET order by sales order id (404 when unknown)</summary>
    public Reply GetOrder(PartnerState state, string salesOrderId)
    {
        var order = state.Orders.FirstOrDefault(item => item.SalesOrderId == salesOrderId);

        return order is null ? Err(404, "Not Found", $"The order '{salesOrderId}' is unknown.", "ORDER_NOT_FOUND") : new(200, order);
    }

    /// <summary>POST cancellation of position items (comma separated ids): CANCELLED_BY_PARTNER</summary>
    public Reply CancelPositionItems(PartnerState state, string salesOrderId, string positionItemIds)
    {
        var order = state.Orders.FirstOrDefault(item => item.SalesOrderId == salesOrderId);
        if (order is null)
            return Err(404, "Not Found", $"The order '{salesOrderId}' is unknown.", "ORDER_NOT_FOUND");

        var items = new List<PositionItem>();
        foreach (var id in positionItemIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var item = order.PositionItems.FirstOrDefault(position => position.PositionItemId == id);
            if (item is null)
                return Err(404, "Not Found", $"The position item '{id}' is not part of order '{salesOrderId}'.", "POSITION_ITEM_NOT_FOUND");
            if (item.FulfillmentStatus is not ("ANNOUNCED" or "PROCESSABLE" or "CANCELLED_BY_PARTNER"))
                return Err(409, "Conflict", $"The position item '{id}' is {item.FulfillmentStatus} and can no longer be cancelled.", "POSITION_ITEM_NOT_CANCELLABLE");
            items.Add(item);
        }

        var now = DateTime.UtcNow;
        foreach (var item in items.Where(item => item.FulfillmentStatus != "CANCELLED_BY_PARTNER"))
        {
            item.FulfillmentStatus = "CANCELLED_BY_PARTNER";
            item.CancellationDate = Fmt(now);
        }

        Touch(order, now);

        return new(200, order);
    }

    #endregion

    #region Shipments

    /// <summary>POST shipment: positions become SENT; 409 when carrier and tracking number are known</summary>
    public Reply CreateShipment(PartnerState state, JsonNode body)
    {
        var carrier = Str(body?["trackingKey"], "carrier");
        var trackingNumber = Str(body?["trackingKey"], "trackingNumber");
        var shipDate = ParseDate(Str(body, "shipDate"));
        var from = body?["shipFromAddress"];
        var positions = (body?["positionItems"] as JsonArray ?? []).ToList();

        var errors = new List<ApiError>();
        if (!_carriers.Contains(carrier))
            errors.Add(new ApiError { Path = "trackingKey.carrier", Title = "Invalid carrier", Detail = $"The carrier '{carrier}' is unknown." });
        if (string.IsNullOrWhiteSpace(trackingNumber) && _parcelCarriers.Contains(carrier))
            errors.Add(new ApiError { Path = "trackingKey.trackingNumber", Title = "Tracking number missing", Detail = $"The carrier {carrier} needs a tracking number." });
        if (shipDate is null || shipDate > DateTime.UtcNow.AddDays(1))
            errors.Add(new ApiError { Path = "shipDate", Title = "Invalid ship date", Detail = "shipDate must be an ISO 8601 date, not in the future." });
        if (string.IsNullOrWhiteSpace(Str(from, "city")) || string.IsNullOrWhiteSpace(Str(from, "zipCode")) || Str(from, "countryCode") is not { Length: 2 or 3 })
            errors.Add(new ApiError { Path = "shipFromAddress", Title = "Invalid ship-from address", Detail = "city, zipCode and countryCode (ISO 3166 alpha-2 or alpha-3) are required." });
        if (!positions.Any())
            errors.Add(new ApiError { Path = "positionItems", Title = "No position items", Detail = "At least one position item is required." });
        if (errors.Any())
            return new(400, new { errors });

        if (!string.IsNullOrWhiteSpace(trackingNumber) && state.Shipments.Any(item => Str(item.TrackingKey, "carrier") == carrier && Str(item.TrackingKey, "trackingNumber") == trackingNumber))
            return Err(409, "Conflict", $"A shipment with carrier {carrier} and tracking number {trackingNumber} already exists.", "SHIPMENT_EXISTS");

        var targets = new List<(Order Order, PositionItem Item)>();
        foreach (var (position, index) in positions.Select((position, index) => (position, index)))
        {
            var order = state.Orders.FirstOrDefault(item => item.SalesOrderId == Str(position, "salesOrderId"));
            var item = order?.PositionItems.FirstOrDefault(item => item.PositionItemId == Str(position, "positionItemId"));
            var returnCarrier = Str(position?["returnTrackingKey"], "carrier");
            if (item is null)
                errors.Add(new ApiError { Path = $"positionItems[{index}]", Title = "Unknown position item", Detail = $"Position item '{Str(position, "positionItemId")}' of order '{Str(position, "salesOrderId")}' is unknown." });
            else if (item.FulfillmentStatus != "PROCESSABLE")
                errors.Add(new ApiError { Path = $"positionItems[{index}]", Title = "Position item not shippable", Detail = $"Position item '{item.PositionItemId}' is {item.FulfillmentStatus}." });
            else if (returnCarrier is not null && !_returnCarriers.Contains(returnCarrier))
                errors.Add(new ApiError { Path = $"positionItems[{index}].returnTrackingKey.carrier", Title = "Invalid return carrier", Detail = $"The return carrier '{returnCarrier}' is unknown." });
            else if (targets.Any(target => target.Item == item))
                errors.Add(new ApiError { Path = $"positionItems[{index}]", Title = "Duplicate position item", Detail = $"Position item '{item.PositionItemId}' occurs twice." });
            else
                targets.Add((order, item));
        }
        if (errors.Any())
            return new(400, new { errors });

        var now = DateTime.UtcNow;
        var shipment = new Shipment
        {
            ShipmentId = Guid.NewGuid().ToString(),
            CreationDate = Fmt(now),
            TrackingKey = body["trackingKey"]!.DeepClone(),
            ShipDate = Fmt(shipDate.Value),
            ShipFromAddress = from!.DeepClone(),
            PositionItems = body["positionItems"]!.DeepClone()
        };
        state.Shipments.Add(shipment);

        foreach (var (order, item) in targets)
        {
            item.FulfillmentStatus = "SENT";
            item.SentDate = Fmt(shipDate.Value);
            item.TrackingInfo = new JsonObject { ["carrier"] = carrier, ["trackingNumber"] = trackingNumber };
            Touch(order, now);
        }

        return new(201, new { shipmentId = shipment.ShipmentId });
    }

    /// <summary>GET shipment by carrier and tracking number (404 when unknown)</summary>
    public Reply GetShipment(PartnerState state, string carrier, string trackingNumber)
    {
        var shipment = state.Shipments.FirstOrDefault(item => string.Equals(Str(item.TrackingKey, "carrier"), carrier, StringComparison.OrdinalIgnoreCase)
            && Str(item.TrackingKey, "trackingNumber") == trackingNumber);

        return shipment is null
            ? Err(404, "Not Found", $"No shipment with carrier {carrier} and tracking number {trackingNumber}.", "SHIPMENT_NOT_FOUND")
            : new(200, shipment);
    }

    #endregion

    #region Catalog

    /// <summary>GET brands, paged</summary>
    public Reply GetBrands(string page, string limit)
    {
        var (p, l, error) = Paging(page, limit, 1000, 1000);
        if (error is not null)
            return error;

        var brands = _seed.Brands.OrderBy(brand => brand.Name, StringComparer.OrdinalIgnoreCase).ToList();

        return new(200, new { brands = brands.Skip(p * l).Take(l).ToList(), links = PageLinks($"{Prefix}/v1/brands", p, l, brands.Count) });
    }

    /// <summary>GET category groups, paged; with category: the groups holding it (404 when none)</summary>
    public Reply GetCategories(string category, string page, string limit)
    {
        if (!string.IsNullOrEmpty(category))
        {
            var matching = _seed.CategoryGroups.Where(group => group.Categories.Contains(category.Trim(), StringComparer.OrdinalIgnoreCase)).ToList();

            return matching.Any()
                ? new(200, new { categoryGroups = matching, links = new List<Link> { new("self", $"{Prefix}/v1/categories?category={Uri.EscapeDataString(category)}") } })
                : Err(404, "Not Found", $"The category '{category}' is unknown.", "CATEGORY_NOT_FOUND");
        }

        var (p, l, error) = Paging(page, limit, 100, 2000);
        if (error is not null)
            return error;

        return new(200, new
        {
            categoryGroups = _seed.CategoryGroups.Skip(p * l).Take(l).ToList(),
            links = PageLinks($"{Prefix}/v1/categories", p, l, _seed.CategoryGroups.Count)
        });
    }

    /// <summary>GET shipping profiles, paged by continuation id; links is an object whose "next" carries it</summary>
    public Reply GetShippingProfiles(string continuationId)
    {
        var offset = 0;
        if (!string.IsNullOrEmpty(continuationId))
        {
            try
            {
                var text = Encoding.UTF8.GetString(Jwt.Decode(continuationId));
                if (!text.StartsWith("sp:") || !int.TryParse(text[3..], out offset) || offset < 0 || offset >= _seed.ShippingProfiles.Count)
                    throw new FormatException();
            }
            catch (FormatException)
            {
                return Err(400, "Bad Request", $"The continuationId '{continuationId}' is not valid.", "INVALID_CONTINUATION_ID", "continuationId");
            }
        }

        var next = offset + ShippingProfilesPageSize;
        var links = new JsonObject { ["self"] = $"{Prefix}/v1/shipping-profiles" + (continuationId is null ? string.Empty : $"?continuationId={Uri.EscapeDataString(continuationId)}") };
        if (next < _seed.ShippingProfiles.Count)
            links["next"] = $"{Prefix}/v1/shipping-profiles?continuationId={Jwt.Encode(Encoding.UTF8.GetBytes($"sp:{next}"))}";

        return new(200, new { results = _seed.ShippingProfiles.Skip(offset).Take(ShippingProfilesPageSize).ToList(), links });
    }

    #endregion
}
