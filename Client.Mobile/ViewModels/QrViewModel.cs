/*
 * Exposes a localized page title and a settable ZXing Result, which nothing in this class reads.
 */
using Client.Mobile.Resources;
using ZXing;

namespace Client.Mobile.ViewModels
{
    public class QrViewModel : BaseViewModel, IQrViewModel
    {
        public string Title => StringResources.QrPageTitle;

        public Result Result { get; set; }

        public QrViewModel()
        { }
    }
}
