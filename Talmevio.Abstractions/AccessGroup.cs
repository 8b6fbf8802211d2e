namespace Talmevio.Abstractions
{
    /// <summary>
    /// A directory group that a device or printer is open to, and that users belong to.
    /// </summary>
    public class AccessGroup
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
