using System.Collections.Generic;

namespace Client.Mobile.Models
{
    /// <summary>
    /// A named group of printers, one section of the printers list.
    /// </summary>
    public class PrinterGroup : List<UniquePrinter>
    {
        public PrinterGroup(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
    }
}
