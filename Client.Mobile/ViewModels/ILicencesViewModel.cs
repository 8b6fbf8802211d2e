/*
 * Exposes a read-only sequence of licenses and, unlike its siblings, does not extend
 * IBaseViewModel.
 */
using Client.Mobile.Models;
using System.Collections.Generic;

namespace Client.Mobile.ViewModels
{
    public interface ILicencesViewModel
    {
        IEnumerable<License> Licenses { get; }

    }
}
