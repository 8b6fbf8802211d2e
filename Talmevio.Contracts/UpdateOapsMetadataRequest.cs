using Talmevio.Contracts.ViewModels;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Changes only the name and comment of an existing oaps.
    /// </summary>
    public class UpdateOapsMetadataRequest : ViewModelBase
    {
        /// <summary>
        /// Id of the oaps (without the deployment id in string)
        /// </summary>
        public string OapsId { get; set; }
        /// <summary>
        /// The new name of the oaps
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The new comment
        /// </summary>
        public string Comment { get; set; }
    }
}
