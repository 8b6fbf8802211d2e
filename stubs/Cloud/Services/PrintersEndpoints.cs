// Stand-in for the print service's cloud: the paths of its printers service under /printers/
// (the printers a user may use, and the devices they print at).
using System;
using System.Linq;
using Cloud.Auth;
using Cloud.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Talmevio.Contracts;

namespace Cloud.Services
{
    /// <summary>
    /// With a tenant token: GET printer/filter/currentuser/accessgroups, GET device/{id},
    /// GET device/userhasaccess/{id}, GET device/FindByIdOrTemporaryId/{id} (the device id as text).
    /// </summary>
    public static class PrintersEndpoints
    {
        public static void MapPrinters(this IEndpointRouteBuilder app)
        {
            var store = app.ServiceProvider.GetRequiredService<CloudStore>();
            var printers = app.MapGroup("/printers").AddEndpointFilter(TenantTokens.Require);

            printers.MapGet("/printer/filter/currentuser/accessgroups", (HttpContext http) =>
            {
                var caller = http.GetCaller();
                lock (store.Gate)
                {
                    return Results.Json(store.Printers
                        .Where(printer => printer.TenantId == caller.TenantId && CloudStore.MayUse(caller.User, caller.TenantId, printer.AccessGroups))
                        .Select(CloudStore.Snapshot).ToList());
                }
            });
            printers.MapGet("/device/{id}", (HttpContext http, string id) =>
                Device(store, http.GetCaller(), device => device.Id == id, device => Results.Json(CloudStore.Snapshot(device))));
            printers.MapGet("/device/userhasaccess/{id}", (HttpContext http, string id) =>
                Device(store, http.GetCaller(), device => device.Id == id,
                    device => Results.Json(CloudStore.MayUse(http.GetCaller().User, device.TenantId, device.AccessGroups))));
            printers.MapGet("/device/FindByIdOrTemporaryId/{id}", (HttpContext http, string id) =>
                Device(store, http.GetCaller(), device => device.Id == id || device.HasValidTemporaryId(id), device => Results.Text(device.Id)));
        }

        /// <summary>
        /// The answer about the tenant's device that matches, or 404.
        /// </summary>
        private static IResult Device(CloudStore store, Caller caller, Func<Device, bool> match, Func<Device, IResult> answer)
        {
            lock (store.Gate)
            {
                var device = store.Devices.FirstOrDefault(device => device.TenantId == caller.TenantId && match(device));
                return device == null ? Results.Text("Device not found", statusCode: 404) : answer(device);
            }
        }
    }
}
