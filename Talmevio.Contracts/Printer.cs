using System.Collections.Generic;
using Talmevio.Abstractions;
using Talmevio.DataAccess.Abstractions;

namespace Talmevio.Contracts
{
    /// <summary>
    /// A printer users print to: direct to one device, or pulled at any of its devices.
    /// </summary>
    public class Printer : DocumentBase
    {
        public string Name { get; set; }

        public PrinterType Type { get; set; }

        /// <summary>
        /// The groups whose members may use the printer.
        /// </summary>
        public List<AccessGroup> AccessGroups { get; set; } = new List<AccessGroup>();

        /// <summary>
        /// The groups whose members get the printer installed.
        /// </summary>
        public List<AccessGroup> AutoDeployGroups { get; set; } = new List<AccessGroup>();

        public List<Deployment> Deployments { get; set; } = new List<Deployment>();

        /// <summary>
        /// Ids of the devices the printer prints at.
        /// </summary>
        public List<string> Devices { get; set; } = new List<string>();
    }
}
