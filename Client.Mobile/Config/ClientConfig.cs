using System.Collections.Specialized;
using Client.Mobile.Ui;

namespace Client.Mobile.Config
{
    /// <summary>
    /// The app's settings, read from the App.config that ships with it, and its theme.
    /// </summary>
    public static class ClientConfig
    {
        /// <summary>
        /// Set by App once the configuration is loaded; every setting below is read from it.
        /// </summary>
        public static NameValueCollection AppSettings { get; set; }

        public static string ApplicationName => AppSettings?["ApplicationName"];

        public static bool IsProduction => bool.TryParse(AppSettings?["IsProduction"], out var isProduction) && isProduction;

        /// <summary>
        /// Set by AccountViewModel from the platform's version service.
        /// </summary>
        public static string Version { get; set; }

        public static string CommonAuthority => AppSettings?["CommonAuthority"];

        public static string ClientId => AppSettings?["ClientId"];

        public static string ReturnUri => AppSettings?["ReturnUri"];

        public static string AuthResourceUri => AppSettings?["AuthResourceUri"];

        public static string GraphResourceUri => AppSettings?["GraphResourceUri"];

        public static string ConfigurationService => AppSettings?["ConfigurationService"];

        public static string PrintingService => AppSettings?["PrintingService"];

        public static string PrintersService => AppSettings?["PrintersService"];

        public static string NotificationHostname => AppSettings?["NotificationHostname"];

        public static Theme Theme { get; } = new Theme();
    }
}
