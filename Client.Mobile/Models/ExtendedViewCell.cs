using Xamarin.Forms;

namespace Client.Mobile.Models
{
    /// <summary>
    /// The list rows' cell.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
    }
}
