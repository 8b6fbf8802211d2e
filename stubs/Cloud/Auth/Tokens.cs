// Stand-in for the print service's cloud: who calls it. The directory's tokens are trusted as they
// come (the phone's sign-in is a stand-in too); tenant tokens are the cloud's own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Cloud.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Cloud.Auth
{
    /// <summary>
    /// A user acting in one of their tenants.
    /// </summary>
    public sealed record Caller(CloudUser User, string TenantId);

    /// <summary>
    /// Reads the directory's bearer token: an unsigned JWT whose payload names the user (upn) and
    /// the resource it was given for (aud).
    /// </summary>
    public static class DirectoryToken
    {
        /// <summary>
        /// The upn when the token was given for the resource whose path is resourcePath (e.g.
        /// "/graph/"), else null.
        /// </summary>
        public static string ReadUpn(HttpRequest request, string resourcePath)
        {
            try
            {
                var parts = Bearer(request)?.Split('.');
                if (parts == null || parts.Length < 2) return null;
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using var json = JsonDocument.Parse(Convert.FromBase64String(payload));
                var audience = json.RootElement.GetProperty("aud").GetString() ?? "";
                var path = Uri.TryCreate(audience, UriKind.Absolute, out var uri) ? uri.AbsolutePath : audience;
                return string.Equals(path.TrimEnd('/'), resourcePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    ? json.RootElement.GetProperty("upn").GetString()
                    : null;
            }
            catch (Exception exception) when (exception is FormatException || exception is JsonException || exception is KeyNotFoundException || exception is InvalidOperationException)
            {
                return null;
            }
        }

        public static string Bearer(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }
    }

    /// <summary>
    /// The opaque tokens given at registerlogin, one per tenant of the user, each remembered as
    /// that user in that tenant while the cloud runs.
    /// </summary>
    public sealed class TenantTokens
    {
        private readonly ConcurrentDictionary<string, Caller> _callers = new ConcurrentDictionary<string, Caller>();

        public string Issue(CloudUser user, string tenantId)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            _callers[token] = new Caller(user, tenantId);
            return token;
        }

        /// <summary>
        /// An endpoint filter: 401 without a known tenant token, else the caller is kept for
        /// GetCaller.
        /// </summary>
        public static ValueTask<object> Require(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            var http = context.HttpContext;
            var tokens = http.RequestServices.GetRequiredService<TenantTokens>();
            var token = DirectoryToken.Bearer(http.Request);
            if (token == null || !tokens._callers.TryGetValue(token, out var caller))
                return ValueTask.FromResult<object>(Results.Text("A tenant token is required", statusCode: 401));
            http.Items[typeof(Caller)] = caller;
            return next(context);
        }
    }

    public static class CallerExtensions
    {
        /// <summary>
        /// The caller that TenantTokens.Require let through.
        /// </summary>
        public static Caller GetCaller(this HttpContext http) => (Caller)http.Items[typeof(Caller)];
    }
}
