extern alias OttoMarketStub;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>
/// The host with the plug-in installed on a fresh database, its typed OTTO client wired to the
/// OTTO Market stand-in (both in process)
/// </summary>
public class ShopFixture : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "otto-tests-" + Guid.NewGuid().ToString("N"));

    public ShopFixture()
    {
        Directory.CreateDirectory(_folder);
        Otto = new WebApplicationFactory<OttoMarketStub::Program>();
        Host = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            builder.UseSetting("ConnectionStrings:Nop", $"Data Source={Path.Combine(_folder, "nop.db")}");
            builder.UseSetting("Tasks:RunScheduled", "false");
            builder.UseSetting("OttoMarket:ProxyUrl", "http://127.0.0.1:5080/");
            builder.ConfigureTestServices(services => services.AddHttpClient<OttoHttpClient>()
                .ConfigurePrimaryHttpMessageHandler(() => Otto.Server.CreateHandler()));
        });
        Client = Host.CreateClient();
    }

    public WebApplicationFactory<OttoMarketStub::Program> Otto { get; }

    public WebApplicationFactory<Program> Host { get; }

    /// <summary>Gets a browser-like client of the host's admin</summary>
    public HttpClient Client { get; }

    /// <summary>
    /// Posts fields with the antiforgery token, as the admin pages' forms and scripts do
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync(string url, params (string Name, object Value)[] fields)
    {
        var page = await Client.GetStringAsync("/Admin");
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var form = fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value?.ToString()))
            .Append(new("__RequestVerificationToken", token));

        return await Client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// Runs code in a service scope of the host, as a request or a task would
    /// </summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Host.Services.CreateScope();
        EngineContext.AmbientScope = scope.ServiceProvider;
        try
        {
            return await action(scope.ServiceProvider);
        }
        finally
        {
            EngineContext.AmbientScope = null;
        }
    }

    /// <summary>
    /// Runs code with the manager subclass that reaches the work behind the licence check
    /// </summary>
    public Task<T> BehindLicenceAsync<T>(Func<ManagerBehindLicence, IServiceProvider, Task<T>> action)
        => InScopeAsync(services => action(ActivatorUtilities.CreateInstance<ManagerBehindLicence>(services), services));

    public void Dispose()
    {
        Client.Dispose();
        Host.Dispose();
        Otto.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }
}
