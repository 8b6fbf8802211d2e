/*
 * Describes a computer's operating system release; strings start empty and Version starts as 0.0,
 * so none is null.
 */
using System;

namespace Talmevio.Contracts
{
    public class ComputerVersion
    {
        public string Name { get; set; } = string.Empty;
        public Version Version { get; set; } = new Version();
        public string Release { get; set; } = string.Empty;
        public string Os { get; set; } = string.Empty;
        public bool IsServer { get; set; }
    }
}
