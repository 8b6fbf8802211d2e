// Stand-in for the print service's cloud: builds the one web application that serves its parts.
using System;
using Cloud.Hub;
using Microsoft.AspNetCore.Builder;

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

            var app = builder.Build();
            app.MapIoTHub();
            return app;
        }
    }
}
