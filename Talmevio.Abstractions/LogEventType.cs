/*
 * Classifies a logged event as an update, a deletion, a creation or other.
 */
namespace Talmevio.Abstractions
{
    public enum LogEventType
    {
        Updated,
        Deleted,
        Created,
        Other
    }
}
