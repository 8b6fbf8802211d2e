/*
 * Display labels for target systems, with Windows and CUPS variants that set either a fixed name
 * or the caller's.
 */
namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    using System;

    public class TargetSystemViewModel
    {
        public string DisplayName { get; set; }
    }

    public class WindowsTarget : TargetSystemViewModel
    {
        public WindowsTarget()
        {
            DisplayName = "Windows";
        }

        public WindowsTarget(Version version)
        {
            // Version 10.0 gives "Windows 10" and 6.1 gives "Windows 6.1"; build and revision are
            // ignored, and a null version throws.
            DisplayName = $"Windows {version.Major}{((version.Minor != 0) ? $".{version.Minor}" : "")}";
        }

        public WindowsTarget(string displayname)
        {
            DisplayName = displayname;
        }
    }

    public class CupsTarget : TargetSystemViewModel
    {
        public CupsTarget()
        {
            this.DisplayName = "CUPS";
        }

        public CupsTarget(string displayname)
        {
            this.DisplayName = displayname;
        }
    }
}
