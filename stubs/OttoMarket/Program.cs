// Stand-in for the OTTO Market partner API: host and routes. The same paths are served under "/" (live) and
// "/sandbox/" (sandbox), two separate in-memory worlds built from seed.json. Default URL http://127.0.0.1:5080
// (override with --urls or ASPNETCORE_URLS; another seed file with --seed <path>).
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using OttoMarket;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
};

var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(json) { ReadCommentHandling = JsonCommentHandling.Skip });

var app = builder.Build();

app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

// Both environments keep all products, update tasks, orders and shipments in memory only, so a
// restart goes back to the seed file, whereas the real service keeps a partner's data.
MapWorld(app.MapGroup("/"), new World(seed, false));
// Here the sandbox is only a path prefix on the same host, whereas the real service runs its
// sandbox on a separate host, so a client switches base URL there rather than adding a path.
MapWorld(app.MapGroup("/sandbox"), new World(seed, true));

app.MapFallback((HttpContext context) => Answer(World.Err(404, "Not Found", $"No endpoint {context.Request.Method} {context.Request.Path}.", "NO_ENDPOINT")));

Console.WriteLine($"OTTO Market stand-in: seed {seedPath}, {seed.Partners.Count} partners, {seed.CategoryGroups.Count} category groups, {seed.Brands.Count} brands");
app.Run();

// Writes a reply as JSON
IResult Answer(Reply reply) => Results.Json(reply.Body, json, statusCode: reply.Status);

// Reads a JSON request body; null with an error reply when it is not JSON
static async Task<(JsonNode Body, Reply Error)> ReadJsonAsync(HttpRequest request)
{
    try
    {
        return (await JsonNode.ParseAsync(request.Body), null);
    }
    catch (JsonException exception)
    {
        return (null, World.Err(400, "Bad Request", $"The body is not valid JSON: {exception.Message}", "INVALID_JSON"));
    }
}

// Maps all paths of one environment
void MapWorld(RouteGroupBuilder root, World world)
{
    // Runs an action on the caller's partner state under the environment's lock, after completing due update tasks
    IResult Run(HttpContext context, Func<PartnerState, Reply> action)
    {
        var state = (PartnerState)context.Items["partner"];
        lock (world.Sync)
        {
            world.Tick(state);
            return Answer(action(state));
        }
    }

    // Same for actions taking the JSON body
    async Task<IResult> RunWithBody(HttpContext context, Func<PartnerState, JsonNode, Reply> action)
    {
        var (body, error) = await ReadJsonAsync(context.Request);
        return error is not null ? Answer(error) : Run(context, state => action(state, body));
    }

    // Handler of an action taking the JSON body (typed as Delegate so that its IResult is written)
    Delegate WithBody(Func<PartnerState, JsonNode, Reply> action) => (HttpContext context) => RunWithBody(context, action);

    static string Q(HttpContext context, string name) => context.Request.Query[name].FirstOrDefault();

    root.MapPost("v1/authentication/token", async (HttpContext context, CancellationToken cancellationToken) =>
    {
        if (!context.Request.HasFormContentType)
            return Answer(new(400, new { error = "invalid_request", error_description = "application/x-www-form-urlencoded body expected." }));

        var form = await context.Request.ReadFormAsync(cancellationToken);
        return Answer(world.IssueToken(form["grant_type"], form["client_id"], form["client_secret"], form["scope"]));
    });

    // Any valid token of this environment reaches every route below, because the scope in the
    // token is never compared with the route. The real service refuses a token that lacks the
    // scope an endpoint needs.
    var api = root.MapGroup("").AddEndpointFilter(async (context, next) =>
    {
        var state = world.Authenticate(context.HttpContext.Request.Headers.Authorization);
        if (state is null)
        {
            context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return Answer(World.Err(401, "Unauthorized", "A valid bearer token of this environment is required.", "UNAUTHORIZED"));
        }

        context.HttpContext.Items["partner"] = state;
        return await next(context);
    });

    // Products and update tasks
    api.MapGet("v1/products", (HttpContext c) => Run(c, s => world.GetProducts(s, Q(c, "sku"), Q(c, "page"), Q(c, "limit"))));
    api.MapPost("v1/products", WithBody(world.PostProducts));
    api.MapPost("v1/products/prices", WithBody(world.PostPrices));
    api.MapPost("v1/products/active", WithBody(world.PostActiveStatus));
    api.MapGet("v1/products/marketplace-status", (HttpContext c) => Run(c, s => world.GetMarketplaceStatusList(s, Q(c, "fromDate"), Q(c, "page"), Q(c, "limit"))));
    api.MapGet("v1/products/{sku}/marketplace-status", (HttpContext c, string sku) => Run(c, s => world.GetMarketplaceStatus(s, Uri.UnescapeDataString(sku))));
    api.MapGet("v1/update-tasks/{processId}", (HttpContext c, string processId) => Run(c, s => world.GetTask(s, processId, false)));
    api.MapGet("v1/update-tasks/{processId}/failed", (HttpContext c, string processId) => Run(c, s => world.GetTask(s, processId, true)));

    // Inventory
    api.MapPost("v1/inventory/quantities", WithBody(world.PostQuantities));
    api.MapPost("v1/inventory/delivery-informations", WithBody(world.PostDeliveryInformation));

    // Orders and shipments
    api.MapGet("v5/orders", (HttpContext c) => Run(c, s => world.GetOrders(s, Q(c, "fromDate"), Q(c, "fromOrderDate"), Q(c, "fulfillmentStatus"), Q(c, "limit"), Q(c, "nextcursor"))));
    api.MapGet("v5/orders/{salesOrderId}", (HttpContext c, string salesOrderId) => Run(c, s => world.GetOrder(s, salesOrderId)));
    api.MapPost("v5/test/orders", (HttpContext c) => Run(c, world.CreateTestOrder));
    api.MapPost("v5/orders/{salesOrderId}/positionItems/{positionItemIds}/cancellation", (HttpContext c, string salesOrderId, string positionItemIds) =>
        Run(c, s => world.CancelPositionItems(s, salesOrderId, positionItemIds)));
    api.MapPost("v1/orders/shipments", WithBody(world.CreateShipment));
    api.MapGet("v1/orders/shipments/carriers/{carrier}/trackingnumbers/{trackingNumber}", (HttpContext c, string carrier, string trackingNumber) =>
        Run(c, s => world.GetShipment(s, carrier, Uri.UnescapeDataString(trackingNumber))));

    // Catalog
    api.MapGet("v1/brands", (HttpContext c) => Run(c, _ => world.GetBrands(Q(c, "page"), Q(c, "limit"))));
    api.MapGet("v1/categories", (HttpContext c) => Run(c, _ => world.GetCategories(Q(c, "category"), Q(c, "page"), Q(c, "limit"))));
    api.MapGet("v1/shipping-profiles", (HttpContext c) => Run(c, _ => world.GetShippingProfiles(Q(c, "continuationId"))));
}
