/*
 * Asks to configure an Oaps for a device with a deployment and color, collate and duplex settings.
 */
namespace Talmevio.Contracts
{
    public class OapsConfigurationRequest
    {
        public string OapsId { get; set; }
        public string OapsName { get; set; }
        public string DeviceId { get; set; }
        public Deployment Deployment { get; set; }
        public bool Color { get; set; }
        public bool Collate { get; set; }
        public bool Duplex { get; set; }

    }
}
