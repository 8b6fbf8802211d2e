using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A label that shows <see cref="FAIcon"/> glyphs in the FontAwesome icon font.
    /// </summary>
    public class FontAwesomeFontLabel : Label
    {
        public FontAwesomeFontLabel()
        {
            // A dynamic resource is looked up in the application's resources once the label is
            // on a page, and leaves the default font when the resource is missing.
            SetDynamicResource(FontFamilyProperty, "FontAwesome");
            VerticalTextAlignment = TextAlignment.Center;
        }
    }
}
