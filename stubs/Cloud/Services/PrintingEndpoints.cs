// Stand-in for the print service's cloud: the paths of its printing service under /printing/.
using Cloud.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud.Services
{
    /// <summary>
    /// With a tenant token: GET printjob/user/all, GET printjob/device/{deviceId},
    /// POST printjob/create, POST document/process (the job id as a JSON string),
    /// POST printjob/release, POST printjob/abort (the job ids as a JSON array).
    /// </summary>
    public static class PrintingEndpoints
    {
        public static void MapPrinting(this IEndpointRouteBuilder app)
        {
            var printing = app.ServiceProvider.GetRequiredService<PrintingService>();
            var group = app.MapGroup("/printing").AddEndpointFilter(TenantTokens.Require);

            group.MapGet("/printjob/user/all", (HttpContext http) => printing.UserJobs(http.GetCaller()));
            group.MapGet("/printjob/device/{deviceId}", (HttpContext http, string deviceId) => printing.DeviceJobs(http.GetCaller(), deviceId));
            group.MapPost("/printjob/create", (HttpContext http, CreateJobRequest request) => printing.CreateAsync(http.GetCaller(), request));
            group.MapPost("/document/process", (HttpContext http, [FromBody] string jobId) => printing.ProcessAsync(http.GetCaller(), jobId));
            group.MapPost("/printjob/release", (HttpContext http, ReleaseRequest request) => printing.Release(http.GetCaller(), request));
            group.MapPost("/printjob/abort", (HttpContext http, [FromBody] string[] jobIds) => printing.AbortAsync(http.GetCaller(), jobIds));
        }
    }
}
