// Stand-in for the ZXing.Net.Mobile.Forms package, which no registry serves: the overlay drawn over
// the scanner, with only the members the phone app's ScanQrPage sets.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The text shown over the scanner's camera view.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        /// <summary>The bindable property behind <see cref="TopText"/>.</summary>
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(
            nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty,
            propertyChanged: (overlay, oldValue, newValue) => ((ZXingDefaultOverlay)overlay)._topLabel.Text = (string)newValue);

        /// <summary>The bindable property behind <see cref="ShowFlashButton"/>.</summary>
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(
            nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        private readonly Label _topLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Start
        };

        /// <summary>
        /// An overlay whose top label shows <see cref="TopText"/>.
        /// </summary>
        public ZXingDefaultOverlay()
        {
            Children.Add(_topLabel);
        }

        /// <summary>The text shown at the top.</summary>
        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        /// <summary>
        /// Whether a torch button is offered. The phone stand-in has no torch, so none is drawn.
        /// </summary>
        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
