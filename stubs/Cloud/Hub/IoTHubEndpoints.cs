// Stand-in for the print service's cloud: the HTTP paths of its IoT hub under /hub/.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud.Hub
{
    /// <summary>
    /// Service paths (signed with the service key): PUT/GET devices/{id}, POST devices/query,
    /// POST devices/{id}/messages, POST devices/{id}/methods. Device paths (signed with the device
    /// key): POST devices/{id}/connect and /close, GET devices/{id}/messages/next,
    /// DELETE devices/{id}/messages/{lockToken}, GET devices/{id}/methods/next,
    /// POST devices/{id}/methods/{requestId}.
    /// </summary>
    public static class IoTHubEndpoints
    {
        public static IServiceCollection AddIoTHub(this IServiceCollection services) => services.AddSingleton<IoTHubService>();

        public static void MapIoTHub(this IEndpointRouteBuilder app)
        {
            var hub = app.ServiceProvider.GetRequiredService<IoTHubService>();

            var service = app.MapGroup("/hub/devices").AddEndpointFilter((context, next) =>
                hub.IsService(context.HttpContext.Request) ? next(context) : ValueTask.FromResult<object>(Results.Text("Wrong service key", statusCode: 401)));
            service.MapPut("/{id}", (string id) => hub.AddDevice(id));
            service.MapGet("/{id}", (string id) => hub.GetDevice(id));
            service.MapPost("/query", (QueryRequest request) => hub.Query(request));
            service.MapPost("/{id}/messages", (string id, SendRequest request) => hub.Send(id, request));
            service.MapPost("/{id}/methods", (string id, InvokeRequest request, CancellationToken aborted) => hub.InvokeAsync(id, request, aborted));

            var device = app.MapGroup("/hub/devices/{id}").AddEndpointFilter((context, next) =>
            {
                var request = context.HttpContext.Request;
                var refused = hub.CheckDevice((string)request.RouteValues["id"], request);
                return refused == null ? next(context) : ValueTask.FromResult<object>(refused);
            });
            device.MapPost("/connect", (string id) => hub.Connect(id));
            device.MapPost("/close", (string id) => hub.Close(id));
            device.MapGet("/messages/next", (string id, CancellationToken aborted) => hub.ReceiveAsync(id, aborted));
            device.MapDelete("/messages/{lockToken}", (string id, string lockToken) => hub.Complete(id, lockToken));
            device.MapGet("/methods/next", (string id, CancellationToken aborted) => hub.TakeMethodAsync(id, aborted));
            device.MapPost("/methods/{requestId}", (string id, string requestId, MethodAnswer answer) => hub.Answer(id, requestId, answer));
        }

        /// <summary>
        /// The service connection string for the address the cloud is bound to (after it started).
        /// </summary>
        public static string GetIoTHubConnectionString(this WebApplication app)
        {
            var hub = app.Services.GetRequiredService<IoTHubService>();
            var address = new Uri(app.Urls.First());
            return $"HostName={address.Authority};SharedAccessKeyName={hub.KeyName};SharedAccessKey={hub.Key}";
        }
    }
}
