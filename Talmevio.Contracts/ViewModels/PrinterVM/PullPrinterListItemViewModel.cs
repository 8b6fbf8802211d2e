/*
 * Builds a list row for a pull printer from the printer, its Oaps entries and whether the current
 * user may use it. Group collections are copied into new lists at construction. The Replace
 * handling makes Json.NET assign fresh lists when deserializing rather than adding to existing
 * ones.
 */
namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    using Talmevio.Abstractions;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    public class PullPrinterListItemViewModel : PrinterListItemViewModelBase
    {
        public PullPrinterListItemViewModel(Printer printer, List<Oaps> oaps, bool isAllowedForUseByCurrentUser) : base(printer)
        {
            IsAllowedForUseByCurrentUser = isAllowedForUseByCurrentUser;
            AccessGroups = printer.AccessGroups.ToList();
            AutoDeployGroups = printer.AutoDeployGroups.ToList();
            // Holds the printer's own Deployments list by reference, unlike the groups above,
            // which are copied.
            Deployments = printer.Deployments;
            // Wraps each Oaps entry in an OapsViewModel, in order; a null oaps list throws.
            Oaps = oaps.Select(o => new OapsViewModel(o)).ToList();

            Printer = printer;
            PrinterName = printer.Name;
            // Replaces the Devices of the printer passed in with a list copy, so this constructor
            // changes its argument.
            Printer.Devices = printer.Devices.ToList();
        }

        public bool IsAllowedForUseByCurrentUser { get; private set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<AccessGroup> AccessGroups { get; private set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<AccessGroup> AutoDeployGroups { get; private set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<Deployment> Deployments { get; private set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<OapsViewModel> Oaps { get; private set; }

        public Printer Printer { get; private set; }

        public string PrinterName { get; private set; }
    }
}
