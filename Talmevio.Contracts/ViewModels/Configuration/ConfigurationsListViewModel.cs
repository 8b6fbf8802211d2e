/*
 * Builds view models for a list of printer configurations. Each item joins an Oaps configuration
 * with its deployment and the printers using it, reducing the driver to a "model / version" label,
 * the settings to collate, colour and duplex, and the target to its description. The list model
 * comes either from ready items, leaving the string properties empty, or from request cookies,
 * tenant and anti-forgery token, which builds the cookie header once in the constructor and leaves
 * Configurations null.
 */
namespace Talmevio.Contracts.ViewModels.Configuration
{
    using Microsoft.AspNetCore.Http;
    using System.Collections.Generic;
    using System.Linq;

    public class ConfigurationsListViewModel
    {
        /// <summary>
        /// Set only by the cookie constructor, and read only while that constructor builds
        /// CookieString.
        /// </summary>
        private readonly IRequestCookieCollection cookiesReadonly;

        public string TenantId { get; set; } = "";

        public string CookieString { get; set; } = "";

        public string AntiForgeryToken { get; set; } = "";

        public List<ConfigurationListItemViewModel> Configurations { get; set; }

        public ConfigurationsListViewModel(List<ConfigurationListItemViewModel> configurations)
        {
            this.Configurations = configurations;
        }

        public ConfigurationsListViewModel(IRequestCookieCollection cookies, string tenantId, string antiForgeryToken)
        {
            this.TenantId = tenantId;
            this.AntiForgeryToken = antiForgeryToken;
            this.cookiesReadonly = cookies;
            // Must come after cookiesReadonly is assigned, because GetCookieString reads it
            // through GetCookieItem.
            this.CookieString = this.GetCookieString();
        }

        /// <summary>
        /// Builds a cookie header from four fixed cookies, in this order and always joined by three
        /// separators. A missing cookie becomes an empty entry, so with only the last one present
        /// the result is ";;;.TalmevioCloudPrint.ActiveTenantId=&lt;value&gt;".
        /// </summary>
        private string GetCookieString()
        {
            return GetCookieItem(".AspNetCore.Cookies") + ";" + GetCookieItem(".AspNetCore.CookiesC1")
                + ";" + GetCookieItem(".AspNetCore.CookiesC2") + ";" + GetCookieItem(".TalmevioCloudPrint.ActiveTenantId");
        }

        private string GetCookieItem(string cookieName)
        {
            // When the cookie is absent, value stays null, which the check below turns into an
            // empty entry.
            this.cookiesReadonly.TryGetValue(cookieName, out string value);

            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            else
            {
                // A cookie .AspNetCore.Cookies holding "abc" yields ".AspNetCore.Cookies=abc".
                return cookieName + "=" + value;
            }
        }
    }

    public class ConfigurationListItemViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DriverName { get; set; }

        public Settings Settings { get; set; }

        public OperatingSystem OperatingSystem { get; set; }

        public List<string> PrintersUsedBy { get; set; }

        public string Comment { get; set; }

        public ConfigurationListItemViewModel(Oaps configuration, Deployment deployment, IEnumerable<Printer> printers)
        {
            this.Id = configuration.Id;
            this.Name = configuration.Name;
            this.Comment = configuration.Comment;
            // A Model of "M1" with a Version of 3.0 gives "M1 / 3.0"; a null part becomes an empty
            // string in the concatenation.
            this.DriverName = deployment.Model + " / " + deployment.Version;
            this.Settings = new Settings(configuration);
            this.OperatingSystem = new OperatingSystem(configuration.TargetEnvironment);
            // Copies printer names into a new list in the order given, keeping duplicates; a null
            // printers sequence throws.
            this.PrintersUsedBy = printers.Select(p => p.Name).ToList();
        }
    }

    public class OperatingSystem
    {
        public string Name { get; set; }

        /// <summary>
        /// Reads Name on each access, so it always matches Name.
        /// </summary>
        public string Displayname => this.Name;

        public OperatingSystem(TargetEnvironment configurationTargetEnvironment)
        {
            this.Name = configurationTargetEnvironment.TargetDescription;
        }
    }

    public class Settings
    {
        public bool Collate { get; set; }

        public bool Color { get; set; }

        public Duplex Duplex { get; set; }

        public Settings(Oaps configuration)
        {
            this.Collate = configuration.Collate;
            this.Color = configuration.Color;
            this.Duplex = configuration.Duplex;
        }
    }
}
