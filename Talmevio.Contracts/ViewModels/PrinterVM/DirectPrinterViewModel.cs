/*
 * Extends the printer view model with an access flag, the associated device and its mapped
 * deployments. Without an associated device, Device stays null and no deployments are mapped.
 */
namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    using System.Collections.Generic;

    public class DirectPrinterViewModel : PrinterViewModel
    {
        public bool HasAccess { get; set; } 

        public DirectPrinterViewModel(Printer printer, List<Deployment> deployments, Device associatedDevice, List<Oaps> oaps, bool hasAccess = true) : base(printer, oaps)
        {
            // Set before the early return, so the access flag is recorded even for a printer with
            // no device.
            HasAccess = hasAccess;

            if(associatedDevice == null) { return; }
            Device = new AssociatedDeviceInfoViewModel(associatedDevice);
            // Runs only when a device is given, and then needs a non-null deployments list, since
            // the loop enumerates it.
            Deployments = this.MapDeployments(deployments);
        }

        public DirectPrinterViewModel()
        {
        }

        public AssociatedDeviceInfoViewModel Device { get; set; }

        private List<PrinterDeploymentViewModel> MapDeployments(List<Deployment> deployments)
        {
            var res = new List<PrinterDeploymentViewModel>();
            foreach (var t in deployments)
            {
                // Maps each deployment one to one and in order; Target's label is just the
                // ToString text of TargetEnvironment.Target.
                res.Add(new PrinterDeploymentViewModel
                {
                    Id = t.Id,
                    DriverId = t.DriverId,
                    DriverBrand = t.Brand,
                    DriverModel = t.Model,
                    DriverPrintProcessor = t.PrintProcessor,
                    DriverVersion = t.Version,
                    OapsIds = t.OapsIds,
                    Target = new TargetSystemViewModel()
                    {
                        DisplayName = t.TargetEnvironment.Target.ToString()
                    }
                });
            }

            return res;
        }
    }
}
