// Stand-in for the Xamarin.Essentials package's DeviceDisplay, which the served package's
// netstandard build leaves to the phone (it throws there): only the members the phone app reads.
// The phone stand-in sets MainDisplayInfo from its screen.
namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's screen.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>
        /// The main screen's height, set by the platform.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; }
    }

    /// <summary>
    /// A screen's height in pixels.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double height)
        {
            Height = height;
        }

        /// <summary>The height in pixels.</summary>
        public double Height { get; }
    }
}
