/*
 * Projects a Device into its identity, addresses, location and a capabilities view; the
 * parameterless constructors leave every property at its default.
 */
namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    public class AssociatedDeviceInfoViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string AdminUrl { get; set; }

        public string Uri { get; set; }

        public string Location { get; set; }

        public CapabilitiesViewModel Capabilities { get; set; }

        public AssociatedDeviceInfoViewModel(Device associatedDevice)
        {
            Id = associatedDevice.Id;
            Name = associatedDevice.Name;
            // The device's Url is exposed under the name Uri.
            Uri = associatedDevice.Url;
            AdminUrl = associatedDevice.AdminUrl;
            Location = associatedDevice.Location;
            Capabilities = new CapabilitiesViewModel(associatedDevice);
        }

        public AssociatedDeviceInfoViewModel()
        {
        }
    }

    public class CapabilitiesViewModel
    {
        public bool? Color { get; set; }

        public bool? Duplex { get; set; }

        public bool? Collate { get; set; }

        public bool LargePaper { get; set; }

        public bool? Staple { get; set; }

        public CapabilitiesViewModel(Device device)
        {
            Color = device.Color;
            Duplex = device.Duplex;
            Collate = device.Collate;
            Staple = device.Staple;
            // LargePaper alone is non-nullable here: a null from the device becomes false, while
            // the other capabilities keep null.
            LargePaper = device.LargePaper ?? false;
        }

        public CapabilitiesViewModel()
        {
        }
    }
}
