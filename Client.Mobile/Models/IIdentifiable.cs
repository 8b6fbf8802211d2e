/*
 * List item with a unique id and selected, deleted and expanded flags.
 */
namespace Client.Mobile.Models
{
    public interface IIdentifiable
    {
        string UniqueId { get; }
        bool Selected { get; set; }
        bool Deleted { get; set; }
        bool Expanded { get; set; }
    }
}
