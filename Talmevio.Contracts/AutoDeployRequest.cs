/*
 * Describes a client's user, address, host name, OS and already installed printers, a list that
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Talmevio.Contracts
{
    public class AutoDeployRequest
    {
        public string UserId { get; set; }
        public string IpNumber { get; set; }
        public string Hostname { get; set; }
        public string Os { get; set; }
        public List<string> InstalledPrinters { get; set; } = new List<string>();
    }
}
