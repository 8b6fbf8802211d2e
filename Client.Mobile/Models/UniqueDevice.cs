using Talmevio.Contracts;

namespace Client.Mobile.Models
{
    /// <summary>
    /// A device as the app lists it, such as the one a scanned code names.
    /// </summary>
    public class UniqueDevice : Device, IIdentifiable
    {
        public string UniqueId => Id;

        public bool Selected { get; set; }

        public bool Deleted { get; set; }

        public bool Expanded { get; set; }
    }
}
