namespace Talmevio.Contracts
{
    /// <summary>
    /// A printer configuration (oaps) made from a driver deployment, with its print settings.
    /// </summary>
    public class Oaps
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public TargetEnvironment TargetEnvironment { get; set; }

        public bool Collate { get; set; }

        public bool Color { get; set; }

        public Duplex Duplex { get; set; }
    }
}
