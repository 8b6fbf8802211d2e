/*
 * Platform hook showing an undo prompt bound to a jobs view model.
 */
using Client.Mobile.ViewModels;

namespace Client.Mobile.Abstractions
{
    public interface ISnackbar
    {
        void ShowUndo(JobsViewModel model);
    }
}
