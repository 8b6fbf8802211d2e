/*
 * Extension methods that read identity values from a ClaimsPrincipal's claims, each by a fixed
 * claim type. Single-value lookups go through the private FindFirstValue, which yields null when
 * the claim is absent. Multi-value lookups go through FindAllValues, which drops blank values.
 * FindUserUniqueId and FindUserName try several claim types in turn and take the first that gives
 * a value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;

namespace Talmevio.Abstractions
{
    public static class ClaimsPrincipalExtensions
    {
        public static string[] FindAllValues(this ClaimsPrincipal principal, string claimType)
        {
            // Returns an empty array, not null, when no claim matches, and drops whitespace-only
            // values.
            return principal.FindAll(claimType).Select(claim => claim?.Value).Where(value => !string.IsNullOrWhiteSpace(value)).ToArray();
        }

        private static string FindFirstValue(this ClaimsPrincipal principal, string type)
        {
            return principal.FindFirst(type)?.Value;
        }

        public static string FindTenantId(this ClaimsPrincipal principal)
        {
            const string tidType = "http://schemas.microsoft.com/identity/claims/tenantid";
            return principal.FindFirstValue(tidType);
        }
        
        public static string FindUserUniqueId(this ClaimsPrincipal principal)
        {
            const string oidType = "http://schemas.microsoft.com/identity/claims/objectidentifier";
            const string oldIdType = "https://app.lrscloudprint.com/identity/claims/userid";
            // The second claim type is read only when the object identifier claim is absent; an
            // empty-string object identifier is returned as it is.
            return principal.FindFirstValue(oidType) ?? principal.FindFirstValue(oldIdType);
        }

        public static string FindIssuer(this ClaimsPrincipal principal)
        {
            const string issType = "iss";
            return principal.FindFirstValue(issType);
        }

        public static string FindDisplayName(this ClaimsPrincipal principal)
        {
            const string nameType = "name";
            return principal.FindFirstValue(nameType);
        }

        public static string FindUserName(this ClaimsPrincipal principal)
        {
            const string byUserType = "https://app.lrscloudprint.com/identity/claims/byuser";
            const string upnType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";

            var value = principal.FindFirstValue(byUserType);
            // Blank values fall through to the next source here, whereas FindUserUniqueId falls
            // through only on null.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = principal.FindFirstValue(upnType);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                // The identity's own name is the last source tried.
                value = principal.Identity.Name;
            }

            // Lowercased with the invariant culture, so "Alice" and "ALICE" yield the same value;
            // null stays null.
            return value?.ToLowerInvariant();
        }

        private static bool IsSignedInToApplication(this ClaimsPrincipal principal)
        {
            return principal.Identity != null && principal.Identity.IsAuthenticated;
        }

        /// <summary>
        /// Returns a new list, which is empty when the principal has no role claims.
        /// </summary>
        public static List<string> FindRoles(this ClaimsPrincipal principal)
        {
            const string roleType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
            return FindAllValues(principal, roleType).ToList();
        }

        public static List<string> FindGroups(this ClaimsPrincipal principal)
        {
            const string groupType = "groups";
            return FindAllValues(principal, groupType).ToList();
        }
    }
}
