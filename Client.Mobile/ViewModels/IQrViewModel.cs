using Client.Mobile.Views;
using ZXing;

namespace Client.Mobile.ViewModels
{
    /// <summary>
    /// Scanner page contract; the view writes Result back when a code is read.
    /// </summary>
    public interface IQrViewModel : IBaseViewModel
    {
        /// <summary>
        /// Gets the title of the page
        /// </summary>
        string Title { get; }

        /// <summary>
        /// ZXing barcode scaning result. Acts as View's response.
        /// </summary>
        Result Result { get; set; }

    }
}
