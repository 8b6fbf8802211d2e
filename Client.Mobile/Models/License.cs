namespace Client.Mobile.Models
{
    /// <summary>
    /// A third-party package the app ships, with its licence.
    /// </summary>
    public class License
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string LicenseUrl { get; set; }

        public string ProjectUrl { get; set; }
    }
}
