/*
 * Flat view model for one device in a list; the capability flags are bool? so an unknown
 * capability can stay null rather than false.
 */
namespace Talmevio.Contracts.ViewModels.DeviceVM
{
    using Talmevio.Contracts.ViewModels.PrinterVM;
    using System.Collections.Generic;

    public class DeviceListItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ModelName { get; set; }

        public string BonjourName { get; set; }

        public string Url { get; set; }

        public string AdminUrl { get; set; }

        public bool? Collate { get; set; }

        public bool? Color { get; set; }

        public bool? Duplex { get; set; }

        public bool? Staple { get; set; }

        public bool? LargePaper { get; set; }

        public string Location { get; set; }

        public string Notes { get; set; }

        public bool IsHidden { get; set; }

        public List<AccessGroupViewModel> AccessGroups { get; set; }

        public bool IsAssociated { get; set; }

        public bool IsIPPSEnabled
        {
            get
            {
                if(string.IsNullOrEmpty(Url)) { return false; }
                return Url.StartsWith("https://");
            }
        }
    }
}
