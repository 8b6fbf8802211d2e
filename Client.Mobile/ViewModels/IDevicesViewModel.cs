/*
 * Device list contract that adds an async access check by device id.
 */
using Client.Mobile.Models;
using System.Threading.Tasks;

namespace Client.Mobile.ViewModels
{
    public interface IDevicesViewModel : ICollectionBaseViewModel<UniqueDevice>, IBaseViewModel
    {
        Task<bool> UserHasAccess(string deviceId);
    }
}
