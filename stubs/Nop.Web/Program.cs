// Stand-in for nopCommerce's start (Nop.Web): opens the shop database, loads the plug-in, installs it
// once and serves the admin pages the plug-in hangs on.
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddNopHost(builder.Configuration, builder.Environment);

var app = builder.Build();
await app.InitializeNopHostAsync();
app.UseNopHost();
app.Run();

/// <summary>
/// The host program (public for the tests' web application factory)
/// </summary>
public partial class Program
{
}
