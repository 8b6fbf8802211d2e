/*
 * Job list contract for UniqueJob items. It adds job deletion, adding and removing jobs, a
 * waiting-jobs label refreshed on status updates, view background colouring, and the user's
 * tenants.
 */
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels {
    public interface IJobsViewModel
          : ICollectionBaseViewModel<UniqueJob>, IBaseViewModel
    {
        void SetBackground(View view);
        void SetBackground(View view, Color color);

        Task DeleteJobsAsync();

        /// <summary>
        /// Write-only, since no getter is declared.
        /// </summary>
        bool PendingDelete { set; }
        string WaitingJobsLabel { get; }

        IList<UniqueJob> Jobs { get; }

        void AddPrintJob(UniqueJob printJob);
        void RemoveJobFromList(UniqueJob printJob);
        void UpdateWaitingJobsLabelOnStatusUpdate();
        void UnSelectJob(UniqueJob job);

        IList<TalmevioUserTenant> Tenants { get; }

        TalmevioUserTenant ReLoadTenants();
    }
}
