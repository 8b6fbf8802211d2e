/*
 * Checks the Talmevio.Contracts data types with fixed inputs: accounting records built from a
 * print job and device and their redaction, rotation and expiry of a device's temporary ids, name
 * sanitising, driver deployments with their version text, target environment and CUPS version
 * matching, binary file names parsed from paths, and a few extension methods and view models. The
 * culture-dependent version test pins the invariant culture and restores the previous one in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Http;
using Talmevio.Contracts;
using Talmevio.Contracts.ViewModels.Configuration;
using Talmevio.Contracts.ViewModels.DeviceVM;
using Talmevio.Contracts.ViewModels.PrinterVM;
using Xunit;

namespace Talmevio.Tests.Contracts;

public class AccountingTests
{
    static readonly DateTime Created = new(2024, 5, 1);

    /// <summary>
    /// The job has 3 colour pages, 5 monochrome pages and 2 copies. Redact expects PagesTotal to be
    /// 8 (3 + 5), not 16, so copies don't enter that total.
    /// </summary>
    static PrintJobData Job() => new()
    {
        Id = "j", TenantId = "t", UserEmail = "a@b.c", JobName = "doc", CreationTime = Created,
        Printer = new Printer { Id = "p", Type = PrinterType.Pull },
        Document = new PrintJobDocument { PagesColor = 3, PagesMonochrome = 5, Size = 100, Copies = 2 },
    };

    /// <summary>
    /// A colour device keeps the 3/5 split. A device whose Color is false or unknown (null) counts
    /// all 8 pages as monochrome. With no CompletionTime, PrintJobCompleted falls back to
    /// CreationTime.
    /// </summary>
    [Theory]
    [InlineData(true, 3, 5)]
    [InlineData(false, 0, 8)]
    [InlineData(null, 0, 8)]
    public void FromJobAndDevice(bool? color, int colorPages, int monoPages)
    {
        var d = new AccountingData(Job(), new Device { Id = "d", Color = color }, AccountingStatus.Printed);
        Assert.Equal((Created, colorPages, monoPages), (d.PrintJobCompleted, d.PrintJobPagesColor, d.PrintJobPagesMonochrome));
    }

    [Fact]
    public void OptionalParts()
    {
        var job = Job();
        job.CompletionTime = Created.AddHours(1);
        job.Client = new ClientComputer { ClientId = "c1" };
        job.Printer = null;
        // With no device at all, the 3 colour pages are kept, unlike a device whose Color is false
        // or null. A set CompletionTime is used as the completion date, and no printer gives a
        // null PrinterTypeString.
        var d = new AccountingData(job, null, AccountingStatus.Failed);
        Assert.Equal((Created.AddHours(1), "c1", null, 3), (d.PrintJobCompleted, d.ClientComputerId, d.PrinterTypeString, d.PrintJobPagesColor));
    }

    [Fact]
    public void Redact()
    {
        // RedactData puts the given id where the email was, renames the document to "Redacted" and
        // marks the record deleted, but keeps the page counts. A newly constructed empty record
        // already counts as redacted.
        var d = new AccountingData(Job(), null, AccountingStatus.Printed);
        Assert.False(d.IsRedacted());
        d.RedactData("user-1");
        Assert.True(d.IsRedacted());
        Assert.Equal(("user-1", "Redacted", true, 8), (d.UserEmail, d.PrintJobDocumentName, d.Deleted, d.PagesTotal));
        Assert.True(new AccountingData().IsRedacted());
    }

    [Fact]
    public void AuditedAccountingDataIsNotReadBackAsAPrinter()
    {
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(new AuditLog { LogItemType = DocumentType.AccountingData });
        Assert.NotEqual(DocumentType.Printer, Newtonsoft.Json.JsonConvert.DeserializeObject<AuditLog>(json).LogItemType);
    }
}

public class DeviceTests
{
    [Fact]
    public void TemporaryIdRotation()
    {
        var dev = new Device { Id = "dev" };
        // Before any rotation, even the device's own id is not accepted as a temporary id.
        Assert.False(dev.HasValidTemporaryId("dev"));
        // Taken together, the asserts treat the date given as the point where the id being
        // replaced stops counting. With an hour ahead, "dev" is still accepted beside the new id.
        // With an hour past, the first id and "dev" are refused, while the newly made current id
        // stays valid.
        dev.RotateTemporaryIds(DateTime.UtcNow.AddHours(1));
        var first = dev.CurrentTemporaryDeviceId;
        Assert.True(dev.HasValidTemporaryId("dev") && dev.HasValidTemporaryId(first.Id) && first.Id != "dev");
        dev.RotateTemporaryIds(DateTime.UtcNow.AddHours(-1));
        Assert.Equal((first.Id, first.Created), (dev.PreviousTemporaryDeviceId.Id, dev.PreviousTemporaryDeviceId.Created));
        Assert.False(dev.HasValidTemporaryId(first.Id) || dev.HasValidTemporaryId("dev"));
        Assert.True(dev.HasValidTemporaryId(dev.CurrentTemporaryDeviceId.Id));
        // An id expiring at DateTime.MaxValue is not valid at that same instant, so an id is valid
        // only strictly before its Expiration.
        Assert.False(new TemporaryDeviceId { Expiration = DateTime.MaxValue }.IsValid(DateTime.MaxValue));
    }

    [Fact]
    public void SanitizeName()
    {
        // The apostrophe, "#" and "!" are removed, and the outer spaces are trimmed. Letters such
        // as "Å", digits, "-", "_" and inner spaces are kept, so "#1!" becomes "1".
        Assert.Equal("Åsas printer-2_b 1", Device.SanitizeName(" Åsa's printer-2_b #1! "));
        Assert.Throws<ArgumentNullException>(() => Device.SanitizeName(null));
    }
}

public class DeploymentTests
{
    static TargetEnvironment Cups(int major, int minor) => new() { Target = TargetSystem.Cups, CupsVersion = new(major, minor) };

    /// <summary>
    /// A null version becomes "", and a plain version text is unchanged. A "date,version" text has
    /// its date rewritten as yyyy-MM-dd, and an unparseable date becomes DateTime's default
    /// 0001-01-01. "1/2", with no comma, comes out as "1-2".
    /// </summary>
    [Theory]
    [InlineData(null, "")]
    [InlineData("6.1.7600", "6.1.7600")]
    [InlineData("06/21/2006,6.1.7600.16385", "2006-06-21,6.1.7600.16385")]
    [InlineData("junk/x,1.0", "0001-01-01,1.0")]
    [InlineData("1/2", "1-2")]
    public void VersionNormalised(string value, string expected)
    {
        var culture = CultureInfo.CurrentCulture;
        // Pinned to the invariant culture so the result does not change with the machine's
        // culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal(expected, new Deployment { Version = value }.Version);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// The OS text "Cups 2.2" is kept as it is. " cups ", with spaces and in lower case, still
    /// becomes Cups with version 0.0, and a null OS text gives Windows.
    /// </summary>
    [Theory]
    [InlineData("Cups 2.2", "Cups 2.2")]
    [InlineData(" cups ", "Cups 0.0")]
    [InlineData(null, "Windows")]
    public void TargetFromOsVersion(string os, string expected) =>
        Assert.Equal(expected, new Deployment("drv", "hp", "M", "1", null, os).TargetEnvironment.ToString());

    [Fact]
    public void Create()
    {
        // The Id is the driver id, "_" and a 36-character upper-case GUID. The brand is
        // title-cased and an empty print processor becomes "winprint". ToString joins brand,
        // model, version and target with " | ", and an empty deployment prints "<empty
        // deployment>" before its target.
        var d = new Deployment("drv", "KONICA minolta", "C300", "1.0", "", new TargetEnvironment());
        Assert.Matches("^drv_[0-9A-F-]{36}$", d.Id);
        Assert.Equal(("winprint", true, "Konica Minolta | C300 | 1.0 | Windows"), (d.PrintProcessor, d.IsIppEveryWhere, d.ToString()));
        Assert.Equal("<empty deployment> | Cups", new Deployment { TargetEnvironment = Cups(2, 2) }.ToString());
        // A real driver's id is a Guid: it prints with its driver file.
        Assert.False(new Deployment { DriverId = Guid.NewGuid().ToString() }.IsIppEveryWhere);
    }

    [Fact]
    public void Update()
    {
        var target = new TargetEnvironment();
        var d = new Deployment("a", "x", "m", "1", null, target);
        d.OapsIds.Add("o");
        var id = d.Id;
        // Update copies the driver, brand (title-cased "canon" becomes "Canon"), model, version
        // and processor, but keeps the Id and OapsIds. It writes the new target's values into the
        // existing TargetEnvironment object instead of replacing it, which is why target itself
        // now reads "Cups 2.2".
        d.Update(new Deployment("b", "canon", "m2", "2.0", "proc", Cups(2, 2)));
        Assert.Equal((id, "b", "Canon", "m2", "2.0", "proc", "o"), (d.Id, d.DriverId, d.Brand, d.Model, d.Version, d.PrintProcessor, d.OapsIds.Single()));
        Assert.Same(target, d.TargetEnvironment);
        Assert.Equal("Cups 2.2", target.ToString());
    }

    [Fact]
    public void DriverExtensions()
    {
        // GetVersion reads the part after the comma, "6.1.7600.16385", and text that is not a
        // version ("abc") gives 0.0.0.1. The CUPS 2.2 deployment is found for a 2.0 request but
        // not for a 3.0 one.
        var win = new Deployment("d", "b", "M1", "2006-06-21,6.1.7600.16385", "", "Windows");
        var cups = new Deployment("d", "b", "M2", "abc", "", "Cups 2.2");
        var driver = new Driver { Deployments = { win, cups } };
        Assert.Equal(new[] { "M1", "M2" }, driver.GetModels());
        Assert.Equal(new Version(6, 1, 7600, 16385), win.GetVersion());
        Assert.Equal(new Version(0, 0, 0, 1), cups.GetVersion());
        Assert.Same(cups, driver.GetDeploymentByTargetEnvironment(Cups(2, 0)));
        Assert.Null(driver.GetDeploymentByTargetEnvironment(Cups(3, 0)));
    }

    /// <summary>
    /// Equals here is a compatibility test: an environment equals a required one when its CUPS
    /// version is the same or newer. So 3.0 against 2.9 is true, while 2.2 against 2.3 and 1.9
    /// against 2.0 are false.
    /// </summary>
    [Theory]
    [InlineData(3, 0, 2, 9, true)]
    [InlineData(2, 0, 2, 0, true)]
    [InlineData(2, 2, 2, 3, false)]
    [InlineData(1, 9, 2, 0, false)]
    public void CupsCompatibility(int major, int minor, int reqMajor, int reqMinor, bool expected) =>
        Assert.Equal(expected, Cups(major, minor).Equals(Cups(reqMajor, reqMinor)));

    [Fact]
    public void TargetEquality()
    {
        // Windows never equals CUPS 0.0, and an environment never equals a string. A CUPS
        // environment without a version equals any CUPS one, 9.9 included.
        Assert.False(new TargetEnvironment().Equals(Cups(0, 0)));
        Assert.False(Cups(1, 0).Equals((object)"Cups 1.0"));
        Assert.True(new TargetEnvironment { Target = TargetSystem.Cups, CupsVersion = null }.Equals((object)Cups(9, 9)));
        // Equal environments are found as hash keys too.
        Assert.Contains(Cups(2, 2), new HashSet<TargetEnvironment> { Cups(2, 3) });
        // HashSet only calls Equals on items with matching hash codes. So these lookups need the
        // same hash code for every CUPS version, including none.
        Assert.Contains(Cups(2, 2), new HashSet<TargetEnvironment> { new() { Target = TargetSystem.Cups, CupsVersion = null } });
    }

    [Fact]
    public void WindowsVersionWithoutABuildConvertsBack()
    {
        // new Version(10, 0) has an undefined build of -1, so the conversion must set build 0 to
        // equal Version 10.0.0.
        Version version = (WindowsVersion)new Version(10, 0);
        Assert.Equal(new Version(10, 0, 0), version);
    }
}

public class FileTests
{
    [Fact]
    public void FromPath()
    {
        // "12.runner.exe" splits into version 12 and the rest of the name. A file with no name
        // after the number, or a non-numeric prefix, gives null.
        var f = BinaryFile.FromPath("/r/12.runner.exe");
        Assert.Equal((12, "runner.exe"), (f.Version, f.Filename));
        Assert.Null(BinaryFile.FromPath("/r/12"));
        Assert.Null(BinaryFile.FromPath("/r/abc.runner.exe"));
    }

    /// <summary>
    /// The platform prefix is matched without regard to case, and win, mac and deb map to WINDOWS,
    /// OSX and LINUX. Url holds only the file name, not the directory. A missing name or a
    /// non-numeric version gives null.
    /// </summary>
    [Theory]
    [InlineData("/r/win.7.setup.exe", "WINDOWS", 7, "setup.exe")]
    [InlineData("/r/MAC.3.app.pkg", "OSX", 3, "app.pkg")]
    [InlineData("/r/deb.2.run", "LINUX", 2, "run")]
    [InlineData("/r/win.7", null, null, null)]
    [InlineData("/r/win.x.setup.exe", null, null, null)]
    public void FromPathWithOs(string path, string platform, int? version, string name)
    {
        var f = BinaryFile.FromPathWithOs(path);
        Assert.Equal((platform, version, name), (f?.Platform.ToString(), f?.Version, f?.Filename));
        if (f != null) Assert.Equal(Path.GetFileName(path), f.Url);
    }

    [Fact]
    public void GetLatest()
    {
        // Among files in the given path's directory whose names end in "app.exe", the highest
        // number wins, so 2 beats 1. "3.other.exe" is skipped because its name differs, and a bare
        // file name gives null.
        var dir = Directory.CreateTempSubdirectory().FullName;
        foreach (var n in new[] { "1.app.exe", "2.app.exe", "3.other.exe" })
            File.WriteAllText(Path.Combine(dir, n), "");
        Assert.Equal(Path.Combine(dir, "2.app.exe"), BinaryFile.GetLatest(Path.Combine(dir, "app.exe")));
        Assert.Null(BinaryFile.GetLatest("app.exe"));
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Spaces in the app name become dots, and the platform maps to Windows, Mac or Linux, with
    /// FREEBSD falling under Linux. An empty or null environment leaves that part out.
    /// </summary>
    [Theory]
    [InlineData("Talmevio Runner", "WINDOWS", "Test", "Talmevio.Runner.Test.Windows.InstallerInfo.json")]
    [InlineData("App", "OSX", "", "App.Mac.InstallerInfo.json")]
    [InlineData("App", "FREEBSD", null, "App.Linux.InstallerInfo.json")]
    public void InfoFilename(string app, string os, string env, string expected) =>
        Assert.Equal(expected, ClientInstallerInfo.GetInfoFilename(app, OSPlatform.Create(os), env));
}

public class ExtensionTests
{
    public class Target { public string Name { get; set; } }

    [Flags] public enum F { A = 1, B = 2, C = 4 }

    /// <summary>
    /// Keys that match a property are set; a key with no property, such as "Missing", is skipped
    /// without error.
    /// </summary>
    [Fact]
    public void DictionaryToObject() => Assert.Equal("n", new Dictionary<string, string> { ["Name"] = "n", ["Missing"] = "x" }.ToObject<Target>().Name);

    [Fact]
    public void GetFlags()
    {
        // The set flags come back in ascending order. A type argument that is not an enum throws
        // NotSupportedException.
        Assert.Equal(new[] { F.A, F.C }, (F.A | F.C).GetFlags<F>());
        Assert.Throws<NotSupportedException>(() => F.A.GetFlags<int>());
    }
}

public class ViewModelTests
{
    class Cookies : Dictionary<string, string>, IRequestCookieCollection
    {
        /// <summary>
        /// The explicit member maps the dictionary's own Keys onto the interface's
        /// ICollection&lt;string&gt; Keys.
        /// </summary>
        ICollection<string> IRequestCookieCollection.Keys => Keys;
    }

    [Fact]
    public void CookieString()
    {
        var all = new Cookies { [".AspNetCore.Cookies"] = "a", [".AspNetCore.CookiesC1"] = "b", [".AspNetCore.CookiesC2"] = "c", [".TalmevioCloudPrint.ActiveTenantId"] = "t" };
        // CookieString joins the auth cookie, its C1 and C2 chunks and the active tenant cookie as
        // name=value pairs separated by ";".
        Assert.Equal(".AspNetCore.Cookies=a;.AspNetCore.CookiesC1=b;.AspNetCore.CookiesC2=c;.TalmevioCloudPrint.ActiveTenantId=t", new ConfigurationsListViewModel(all, "", "").CookieString);
        var some = new Cookies { [".AspNetCore.Cookies"] = "", [".TalmevioCloudPrint.ActiveTenantId"] = "t" };
        // An empty or missing cookie leaves an empty slot. Here the main cookie is empty and C1
        // and C2 are absent, giving three empty parts before the tenant pair.
        Assert.Equal(";;;.TalmevioCloudPrint.ActiveTenantId=t", new ConfigurationsListViewModel(some, "", "").CookieString);
    }

    [Fact]
    public void DirectPrinterWithoutDeviceShowsNoDeployments()
    {
        var printer = new Printer { Id = "p", Type = PrinterType.Direct };
        var deployments = new List<Deployment> { new Deployment("drv", "hp", "M", "1", null, "Cups 2.2") };
        // A direct printer lists the CUPS 2.2 deployment only when a device is given; with no
        // device the list is empty.
        Assert.Single(new DirectPrinterViewModel(printer, deployments, new Device { Id = "d", Url = "ipp://d" }, new()).Deployments);
        Assert.Empty(new DirectPrinterViewModel(printer, deployments, null, new()).Deployments);
    }

    /// <summary>
    /// 10.0 shows as "Windows 10" without its minor part, while 6.1 keeps it.
    /// </summary>
    [Theory]
    [InlineData(10, 0, "Windows 10")]
    [InlineData(6, 1, "Windows 6.1")]
    public void WindowsTargetName(int major, int minor, string expected) => Assert.Equal(expected, new WindowsTarget(new Version(major, minor)).DisplayName);

    /// <summary>
    /// Only an https URL counts as IPPS; an ipp URL or null gives false.
    /// </summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData("ipp://h", false)]
    [InlineData("https://h", true)]
    public void IppsEnabled(string url, bool expected) => Assert.Equal(expected, new DeviceListItem { Url = url }.IsIPPSEnabled);
}
