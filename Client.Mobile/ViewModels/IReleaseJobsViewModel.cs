/*
 * Extends the job contract with creating a print job for a printer, whose response type the caller
 * chooses, and with releasing jobs to a device using a keep flag.
 */
using Client.Mobile.Models;
using System.Threading.Tasks;

namespace Client.Mobile.ViewModels
{
    public interface IReleaseJobsViewModel
      : IJobsViewModel, ICollectionBaseViewModel<UniqueJob>, IBaseViewModel
    {
        Task<TResponse> CreatePrintJobAsync<TResponse>(string printerId, string jobName, string mimeType);
        Task ReleaseJobsAsync(bool keep, string deviceId);
        string DeviceName { get; set; }
        UniqueDevice Device { get; set; }
    }
}
