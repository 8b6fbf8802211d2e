using Client.Mobile.Views;

namespace Client.Mobile.ViewModels
{
    /// <summary>
    /// Contract for the main page, exposing only its title.
    /// </summary>
    public interface IMainViewModel : IBaseViewModel
    {
        /// <summary>
        /// Gets a string that represents the title of the page
        /// </summary>
        string Title { get; }

    }
}
