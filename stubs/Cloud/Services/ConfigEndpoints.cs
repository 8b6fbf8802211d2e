// Stand-in for the print service's cloud: the paths of its configuration service under /config/
// (sign-in to the tenants, and the phones' notifications).
using System.Linq;
using System.Threading;
using Cloud.Auth;
using Cloud.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud.Services
{
    /// <summary>
    /// POST mobileapp/registerlogin takes the directory's token and gives one tenant token per
    /// tenant of the user; the other paths take a tenant token: POST notificationregistry/addmobileclient
    /// (the mobile id as a JSON string → the phone's hub key as text), GET notification/helloclient/{mobileId}.
    /// </summary>
    public static class ConfigEndpoints
    {
        public static void MapConfig(this IEndpointRouteBuilder app)
        {
            var store = app.ServiceProvider.GetRequiredService<CloudStore>();
            var tokens = app.ServiceProvider.GetRequiredService<TenantTokens>();
            var notifier = app.ServiceProvider.GetRequiredService<PhoneNotifier>();

            app.MapPost("/config/mobileapp/registerlogin", (HttpRequest request) =>
            {
                var user = store.FindUser(DirectoryToken.ReadUpn(request, "/config/"));
                if (user == null) return Results.Text("Not a user of the print service", statusCode: 401);
                lock (store.Gate)
                {
                    return Results.Json(user.Tenants.Select(tenant => new
                    {
                        tenantId = tenant.TenantId,
                        tenantName = store.Tenants.Single(known => known.Id == tenant.TenantId).Name,
                        token = tokens.Issue(user, tenant.TenantId)
                    }).ToList());
                }
            });

            var config = app.MapGroup("/config").AddEndpointFilter(TenantTokens.Require);
            config.MapPost("/notificationregistry/addmobileclient", async (HttpContext http, [FromBody] string mobileId) =>
                string.IsNullOrWhiteSpace(mobileId)
                    ? Results.Text("A mobile id is required", statusCode: 400)
                    : Results.Text(await notifier.RegisterAsync(mobileId, http.GetCaller().User)));
            config.MapGet("/notification/helloclient/{mobileId}", async (HttpContext http, string mobileId, CancellationToken aborted) =>
            {
                var user = http.GetCaller().User;
                if (!notifier.IsRegisteredFor(mobileId, user)) return Results.Text($"Phone '{mobileId}' is not registered for you", statusCode: 404);
                await notifier.HelloAsync(mobileId, user, aborted);
                return Results.Text("sent");
            });
        }
    }
}
