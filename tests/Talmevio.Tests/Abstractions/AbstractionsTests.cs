/*
 * Checks helpers from Talmevio.Abstractions against fixed inputs: IPv4 subnet and address ranges,
 * user id, name and role lookups in a claims principal, the region read from the AZURE_REGION_NAME
 * environment variable, type lookup from assembly-qualified names, tenant switching, chained
 * disposal, and a reset event shared per type argument. Tests that change process-wide state, such
 * as an environment variable or the AppDomain's assembly resolver, put it back in finally blocks
 * so later tests see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using Talmevio.Abstractions;
using Xunit;

namespace Talmevio.Tests.Abstractions;

public class NetworkTests
{
    [Theory]
    [InlineData("10.0.37.5", "255.255.240.0", "10.0.32.0", "10.0.47.255", 4096)]
    [InlineData("10.0.37.5", "255.255.255.255", "10.0.37.5", "10.0.37.5", 1)]
    public void SubnetRange(string ip, string mask, string first, string last, int count)
    {
        var range = IPAddress.Parse(ip).CreateSubnetRange(IPAddress.Parse(mask)).Select(a => a.ToString()).ToList();
        // Comparing one tuple means a failure reports the first, last and count values together.
        Assert.Equal((first, last, count), (range[0], range[^1], range.Count));
    }

    [Fact]
    public void Range()
    {
        var range = new IpAddressRange(IPAddress.Parse("10.0.0.254"), IPAddress.Parse("10.0.1.1"));
        Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" }, range.Select(a => a.ToString()));
        // A range ending at the highest IPv4 address yields exactly its two addresses, so
        // enumeration stops there instead of running past it.
        var top = new IpAddressRange(IPAddress.Parse("255.255.255.254"), IPAddress.Parse("255.255.255.255"));
        Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" }, top.Select(a => a.ToString()));
        // A start address after the end address is refused when the range is built, not when it is
        // enumerated.
        Assert.Throws<ArgumentException>(() => new IpAddressRange(IPAddress.Parse("10.0.1.0"), IPAddress.Parse("10.0.0.255")));
    }
}

public class ClaimsTests
{
    const string Oid = "http://schemas.microsoft.com/identity/claims/objectidentifier";
    const string OldId = "https://app.lrscloudprint.com/identity/claims/userid";
    const string ByUser = "https://app.lrscloudprint.com/identity/claims/byuser";
    const string Upn = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
    const string Role = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

    /// <summary>
    /// Builds a principal from alternating claim type and value pairs; an odd trailing entry is
    /// dropped by the integer division. The identity's name and role claim types are "nm" and "rl",
    /// so the last UserName case passes its name under "nm".
    /// </summary>
    static ClaimsPrincipal P(params string[] c) => new(new ClaimsIdentity(
        Enumerable.Range(0, c.Length / 2).Select(i => new Claim(c[2 * i], c[2 * i + 1])), "test", "nm", "rl"));

    [Fact]
    public void BlankRolesAreLeftOut() => Assert.Equal(new[] { "Admin" }, P(Role, "Admin", Role, " ", Role, "").FindRoles());

    /// <summary>
    /// The object identifier wins over the older user id. Even an empty object identifier still
    /// wins, giving "" and not "u1", so only a missing one falls back to the older claim.
    /// </summary>
    [Theory]
    [InlineData(new[] { Oid, "o1", OldId, "u1" }, "o1")]
    [InlineData(new[] { OldId, "u1" }, "u1")]
    [InlineData(new[] { Oid, "", OldId, "u1" }, "")]
    public void UserUniqueId(string[] claims, string expected) => Assert.Equal(expected, P(claims).FindUserUniqueId());

    /// <summary>
    /// The ByUser claim is preferred and lower-cased. A blank ByUser falls to the Upn claim, an
    /// empty Upn falls to the identity's name claim, and no claims at all gives null.
    /// </summary>
    [Theory]
    [InlineData(new[] { ByUser, "Ann@X.com", Upn, "other" }, "ann@x.com")]
    [InlineData(new[] { ByUser, " ", Upn, "Upn@X.com" }, "upn@x.com")]
    [InlineData(new[] { Upn, "", "nm", "Ident" }, "ident")]
    [InlineData(new string[0], null)]
    public void UserName(string[] claims, string expected) => Assert.Equal(expected, P(claims).FindUserName());
}

public class RegionTests
{
    [Theory]
    [InlineData("westeurope", AzureRegionName.WestEurope)]
    [InlineData(null, null)]
    public void FromEnvironment(string value, AzureRegionName? expected)
    {
        // The previous value is kept so the finally block can restore it. Setting null deletes the
        // variable, which is how the null case runs without a region.
        var old = Environment.GetEnvironmentVariable("AZURE_REGION_NAME");
        Environment.SetEnvironmentVariable("AZURE_REGION_NAME", value);
        try
        {
            // The resolver is built after the variable is set, so the test holds whether the
            // variable is read at construction or on each call.
            var resolver = new AzureIsolatedRegionResolver();
            // Assert.Throws<Exception> passes only when the thrown type is exactly Exception, not
            // a subclass.
            if (expected == null) Assert.Throws<Exception>(() => resolver.GetAzureRegionNameForTenant("t"));
            else Assert.Equal(expected, resolver.GetAzureRegionNameForTenant("t"));
        }
        finally { Environment.SetEnvironmentVariable("AZURE_REGION_NAME", old); }
    }
}

public class SystemTypesTests
{
    /// <summary>
    /// These cases show that spaces around the parts and an unknown culture still resolve. A name
    /// without an assembly part finds the messaging type. An assembly that cannot be found, an
    /// unknown name and a blank name each give null instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("Talmevio.Contracts.Device, Talmevio.Contracts, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", typeof(Talmevio.Contracts.Device))]
    [InlineData(" Talmevio.Contracts.Device , Talmevio.Contracts , Culture=xx", typeof(Talmevio.Contracts.Device))]
    [InlineData("Talmevio.Network.Messaging.Messages.AbortPrintJobAction", typeof(Talmevio.Network.Messaging.Messages.AbortPrintJobAction))]
    [InlineData("Talmevio.Contracts.Device, Nowhere", null)]
    [InlineData("No.Such.Type", null)]
    [InlineData(" ", null)]
    public void InferType(string name, Type expected) => Assert.Equal(expected, SystemTypes.InferType(name));

    [Fact]
    public void FullyPrefixedAssemblyIsLookedUpWithoutTheCompanyPrefix()
    {
        // An installation whose contracts assembly is named "Gryphon.Contracts".
        System.Reflection.Assembly Resolve(object sender, ResolveEventArgs e)
            => new System.Reflection.AssemblyName(e.Name).Name == "Gryphon.Contracts" ? typeof(Talmevio.Contracts.Device).Assembly : null;
        // The handler answers only for the contracts name without its leading "Talmevio." part.
        // The type therefore resolves only if InferType also asks for the assembly under that
        // shortened name. The handler is removed in finally so other tests never see it.
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        try
        {
            Assert.Equal(typeof(Talmevio.Contracts.Device), SystemTypes.InferType("Talmevio.Contracts.Device, Talmevio.Gryphon.Contracts"));
        }
        finally
        {
            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
        }
    }
}

public class DisposalTests
{
    /// <summary>
    /// ReplaceCurrentTenantId returns "old", so the restore must receive that value. Because the
    /// restore throws, TemporaryTenantRestores passes only if disposing TemporaryTenantId keeps the
    /// exception from escaping the using block.
    /// </summary>
    class Provider(List<string> log) : ITenantIdProvider
    {
        public string ReplaceCurrentTenantId(string id) { log.Add("replace " + id); return "old"; }
        public void RestorePreviousTenantId(string id) { log.Add("restore " + id); throw new InvalidOperationException(); }
    }

    class Item(List<string> log, string name) : IDisposable
    {
        /// <summary>
        /// Only the item named "bad" throws from Dispose, after it has logged itself.
        /// </summary>
        public void Dispose() { log.Add(name); if (name == "bad") throw new InvalidOperationException(); }
    }

    [Fact]
    public void TemporaryTenantRestores()
    {
        var log = new List<string>();
        using (new TemporaryTenantId("new", new Provider(log)))
            Assert.Equal(new[] { "replace new" }, log);
        Assert.Equal(new[] { "replace new", "restore old" }, log);
    }

    [Fact]
    public void ChainDisposesEveryItemPastAFailure()
    {
        var log = new List<string>();
        // All four items are disposed in the order given, "c" included after "bad" throws. The
        // Dispose call is not wrapped, so the chain must not let the exception out either.
        new DisposableChain(new Item(log, "a"), new Item(log, "b"), new Item(log, "bad"), new Item(log, "c")).Dispose();
        Assert.Equal(new[] { "a", "b", "bad", "c" }, log);
    }

    class One { }
    class Two { }

    [Fact]
    public void ResetEventSharedPerType()
    {
        // The state belongs to the type argument, not the instance. A Set through one instance is
        // seen by a new One instance but not by a Two instance, and a Reset through a new instance
        // clears it for a. Wait(TimeSpan.Zero) returns at once instead of blocking.
        var a = new StaticResetEvent<One>();
        a.Set();
        Assert.True(new StaticResetEvent<One>().Wait(TimeSpan.Zero));
        Assert.False(new StaticResetEvent<Two>().IsSet);
        new StaticResetEvent<One>().Reset();
        Assert.False(a.IsSet);
    }
}
