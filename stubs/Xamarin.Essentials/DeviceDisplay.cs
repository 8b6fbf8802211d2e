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
        /// The main screen's size and density, set by the platform.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; }
    }

    /// <summary>
    /// A screen's size in pixels and its density.
    /// </summary>
    public readonly struct DisplayInfo
    {
        /// <summary>
        /// A screen of the given size in pixels and density (pixels per device-independent unit).
        /// </summary>
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>The width in pixels.</summary>
        public double Width { get; }

        /// <summary>The height in pixels.</summary>
        public double Height { get; }

        /// <summary>Pixels per device-independent unit.</summary>
        public double Density { get; }
    }
}
