using Xamarin.Essentials;

namespace Client.Mobile.Services
{
    /// <summary>
    /// This phone's identity for notifications: its id, kept with the app's preferences across
    /// restarts, and the notification hub key the cloud gave it.
    /// </summary>
    public static class MobileIdentity
    {
        private const string MobileIdKey = "MobileId";

        public static string MobileId
        {
            get => Preferences.Get(MobileIdKey, null);
            set => Preferences.Set(MobileIdKey, value);
        }

        public static string NotificationKey { get; set; }
    }
}
