namespace Client.Mobile.Models
{
    /// <summary>
    /// A document the app sends to be printed.
    /// </summary>
    public class UniqueDocument : IIdentifiable
    {
        public string Id { get; set; }

        public string UniqueId => Id;

        public bool Selected { get; set; }

        public bool Deleted { get; set; }

        public bool Expanded { get; set; }
    }
}
