// Stand-in for nopCommerce's WithProxy() (Nop.Web.Framework.Infrastructure.Extensions): sends a typed HTTP client's requests
// to the address in the host setting "OttoMarket:ProxyUrl" (environment variable OttoMarket__ProxyUrl), path and query kept.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Web.Framework.Infrastructure.Extensions;

/// <summary>
/// Represents the extensions of the HTTP client builder
/// </summary>
public static class HttpClientBuilderExtensions
{
    /// <summary>Gets the name of the host setting holding the address requests are sent to</summary>
    public static string ProxyUrlSettingName => "OttoMarket:ProxyUrl";

    /// <summary>
    /// Sends the client's requests to the address in the host setting when it is set; otherwise leaves them unchanged
    /// </summary>
    /// <param name="httpClientBuilder">HTTP client builder</param>
    /// <returns>The HTTP client builder</returns>
    public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder)
    {
        return httpClientBuilder.AddHttpMessageHandler(serviceProvider =>
            new ProxyAddressHandler(serviceProvider.GetService<IConfiguration>()));
    }

    /// <summary>
    /// Represents a handler that rewrites each request's scheme, host and port to the configured address
    /// </summary>
    private sealed class ProxyAddressHandler : DelegatingHandler
    {
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="configuration">Host configuration (may be null)</param>
        public ProxyAddressHandler(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Rewrites the request's address when the setting holds an absolute URL, then sends it
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var proxyUrl = _configuration?[ProxyUrlSettingName];
            if (request.RequestUri is { IsAbsoluteUri: true } requestUri
                && !string.IsNullOrWhiteSpace(proxyUrl))
            {
                if (!Uri.TryCreate(proxyUrl.Trim(), UriKind.Absolute, out var proxyUri))
                    throw new InvalidOperationException($"The setting {ProxyUrlSettingName} is not an absolute URL: {proxyUrl}");

                request.RequestUri = new UriBuilder(requestUri)
                {
                    Scheme = proxyUri.Scheme,
                    Host = proxyUri.Host,
                    Port = proxyUri.Port
                }.Uri;
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
