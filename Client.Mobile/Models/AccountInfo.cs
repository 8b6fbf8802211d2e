using Newtonsoft.Json;

namespace Client.Mobile.Models
{
    /// <summary>
    /// The signed-in user as the directory's /me gives it.
    /// </summary>
    public class AccountInfo : IIdentifiable
    {
        public string DisplayName { get; set; }

        [JsonProperty("mail")]
        public string Email { get; set; }

        public string UniqueId => Email;

        public bool Selected { get; set; }

        public bool Deleted { get; set; }

        public bool Expanded { get; set; }
    }
}
