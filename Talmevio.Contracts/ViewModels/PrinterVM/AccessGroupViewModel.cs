/*
 * Holds a name, fixed at construction and serialized to JSON as "displayName", plus an Id that can
 * be set freely.
 */
using Newtonsoft.Json;

namespace Talmevio.Contracts.ViewModels.PrinterVM
{
    public class AccessGroupViewModel
    {
        [JsonProperty(PropertyName = "displayName")]
        public string Name { get; private set; }

        public AccessGroupViewModel(string name)
        {
            Name = name;
        }

        public string Id { get; set; }
    }
}
