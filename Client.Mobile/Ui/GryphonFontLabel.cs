using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A label that shows <see cref="GIcon"/> glyphs in the app's Gryphon icon font.
    /// </summary>
    public class GryphonFontLabel : Label
    {
        public GryphonFontLabel()
        {
            // A dynamic resource is looked up in the application's resources once the label is
            // on a page, and leaves the default font when the resource is missing.
            SetDynamicResource(FontFamilyProperty, "TALMEVIOGryphonFont");
            FontSize = 30;
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalTextAlignment = TextAlignment.Center;
        }
    }
}
