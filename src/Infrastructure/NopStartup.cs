using FluentValidation;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Validators;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Marketplace.Otto.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //http client
            services.AddHttpClient<OttoHttpClient>().WithProxy();
            //plugin services
            services.AddScoped<OttoManager>();
            services.AddScoped<OttoAccountService>();
            services.AddScoped<OttoCatalogService>();
            services.AddScoped<OttoProductService>();
            services.AddScoped<OttoOrderService>();
            services.AddScoped<OttoLogService>();
            services.AddScoped<OttoProductBuilder>();

            // admin factory and validators
            services.AddScoped<OttoModelFactory>();
            services.AddTransient<IValidator<AccountModel>, AccountValidator>();
            services.AddTransient<IValidator<ConfigurationModel>, ConfigurationValidator>();

            //test data
            services.AddScoped<TestDataPlugin>();

            //logger
            services.AddScoped(_ => new FNSLogger(true));
        }

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 3000; //startup configurations of plugins should be loaded after startup configurations of the system
    }
}
