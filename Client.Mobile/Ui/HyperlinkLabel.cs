using System;
using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// An underlined blue label that opens its <see cref="Url"/> when tapped.
    /// </summary>
    public class HyperlinkLabel : Label
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkLabel));

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public HyperlinkLabel()
        {
            TextColor = Color.FromHex(Theme.HexBlue);
            TextDecorations = TextDecorations.Underline;
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Hands an absolute Url to the platform, which opens it in the browser; anything else
        /// is ignored.
        /// </summary>
        private void OnTapped(object sender, EventArgs e)
        {
            if (Uri.TryCreate(Url, UriKind.Absolute, out var uri))
            {
#pragma warning disable CS0618 // Device.OpenUri goes through the platform services.
                Device.OpenUri(uri);
#pragma warning restore CS0618
            }
        }
    }
}
