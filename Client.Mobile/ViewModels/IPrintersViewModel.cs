/*
 * Printer list contract that adds a job's file path and name, a read-only job icon and colour,
 * printers grouped by PrinterGroup, and tenant reloading.
 */
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using System.Collections.Generic;

namespace Client.Mobile.ViewModels
{
    public interface IPrintersViewModel
      : ICollectionBaseViewModel<UniquePrinter>, IBaseViewModel
    {
        string FilePath { get; set; }

        string JobName { get; set; }
        string JobIcon { get; }
        Xamarin.Forms.Color JobIconColor { get; }
        IList<PrinterGroup> AllPrinters { get; }

        TalmevioUserTenant ReLoadTenants();
    }
}
