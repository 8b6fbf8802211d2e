// Stand-in for the print service's cloud: the directory's Graph paths under /graph/ that the app
// reads the signed-in user's name, e-mail and photo from.
using System;
using System.Threading.Tasks;
using Cloud.Auth;
using Cloud.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud.Services
{
    /// <summary>
    /// GET me and GET me/thumbnailPhoto (the api-version is not checked), with the directory's
    /// token given for the Graph resource.
    /// </summary>
    public static class GraphEndpoints
    {
        /// <summary>
        /// A blank (light grey) 32×32 PNG, the photo of every user who has one.
        /// </summary>
        private static readonly byte[] PlaceholderPhoto = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAIAAAD8GO2jAAAAJ0lEQVR42u3NMQ0AAAwDoPr3WC9VsWMJGCA9FoFAIBAIBAKBQPAlGHpfXJeAREnAAAAAAElFTkSuQmCC");

        public static void MapGraph(this IEndpointRouteBuilder app)
        {
            var store = app.ServiceProvider.GetRequiredService<CloudStore>();
            var graph = app.MapGroup("/graph").AddEndpointFilter((context, next) =>
            {
                var user = store.FindUser(DirectoryToken.ReadUpn(context.HttpContext.Request, "/graph/"));
                if (user == null) return ValueTask.FromResult<object>(Results.Text("A Graph token is required", statusCode: 401));
                context.HttpContext.Items[typeof(CloudUser)] = user;
                return next(context);
            });
            graph.MapGet("/me", (HttpContext http) =>
            {
                var user = (CloudUser)http.Items[typeof(CloudUser)];
                return Results.Json(new { displayName = user.DisplayName, mail = user.Mail });
            });
            graph.MapGet("/me/thumbnailPhoto", (HttpContext http) =>
                ((CloudUser)http.Items[typeof(CloudUser)]).HasPhoto
                    ? Results.Bytes(PlaceholderPhoto, "image/png")
                    : Results.Text("The user has no photo", statusCode: 404));
        }
    }
}
