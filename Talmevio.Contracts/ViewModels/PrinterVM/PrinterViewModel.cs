namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Admin view of a printer with its configurations and deployments.
    /// </summary>
    public class PrinterViewModel : ViewModelBase
    {
        public PrinterViewModel(Printer printer, List<Oaps> oaps)
        {
            Id = printer.Id;
            Oaps = oaps.Select(o => new OapsViewModel(o)).ToList();
        }

        public PrinterViewModel()
        {
        }

        public string Id { get; set; }

        public List<OapsViewModel> Oaps { get; set; } = new List<OapsViewModel>();

        public List<PrinterDeploymentViewModel> Deployments { get; set; } = new List<PrinterDeploymentViewModel>();
    }

    /// <summary>
    /// Base of the printer list rows.
    /// </summary>
    public class PrinterListItemViewModelBase
    {
        public PrinterListItemViewModelBase(Printer printer)
        {
        }
    }

    /// <summary>
    /// A deployment as the printer screen shows it.
    /// </summary>
    public class PrinterDeploymentViewModel
    {
        public string Id { get; set; }

        public string DriverId { get; set; }

        public string DriverBrand { get; set; }

        public string DriverModel { get; set; }

        public string DriverPrintProcessor { get; set; }

        public string DriverVersion { get; set; }

        public List<string> OapsIds { get; set; }

        public TargetSystemViewModel Target { get; set; }
    }

    /// <summary>
    /// A configuration as the printer screen lists it.
    /// </summary>
    public class OapsViewModel
    {
        public OapsViewModel(Oaps oaps)
        {
            Id = oaps.Id;
        }

        public string Id { get; set; }
    }
}
