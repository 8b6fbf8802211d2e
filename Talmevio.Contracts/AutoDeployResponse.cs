/*
 * Lists printers to install and to uninstall; both lists start as null.
 */
using System.Collections.Generic;

namespace Talmevio.Contracts
{
    public class AutoDeployResponse
    {
        public List<string> PrinterToInstall { get; set; }
        public List<string> PrinterToUninstall { get; set; }
    }
}
