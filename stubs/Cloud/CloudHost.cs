// Stand-in for the print service's cloud: builds the one web application that serves its parts.
using System;
using Cloud.Auth;
using Cloud.Data;
using Cloud.Hub;
using Cloud.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud
{
    /// <summary>
    /// Builds the cloud stand-in. Settings come from appsettings.json beside the assembly, then from
    /// the arguments (e.g. --urls http://127.0.0.1:0 for a free port).
    /// </summary>
    public static class CloudHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(CloudHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Services.AddIoTHub();
            builder.Services.AddSingleton<CloudStore>();
            builder.Services.AddSingleton<TenantTokens>();
            builder.Services.AddSingleton<PhoneNotifier>();
            builder.Services.AddSingleton<JobBlobs>();
            builder.Services.AddSingleton<PrintingService>();

            var app = builder.Build();
            // The hub's address is known only once the server is bound (the port may be free).
            app.Services.GetRequiredService<PhoneNotifier>().UseHub(() => app.GetIoTHubConnectionString());
            app.MapIoTHub();
            app.MapConfig();
            app.MapGraph();
            app.MapPrinters();
            app.MapPrinting();
            return app;
        }
    }
}
