using System;

namespace Talmevio.DataAccess.Abstractions
{
    /// <summary>
    /// Version of a stored document's shape, as major and minor numbers.
    /// </summary>
    public class DataVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }
    }

    /// <summary>
    /// A document that carries the version it was stored with.
    /// </summary>
    public interface IDataVersion
    {
        DataVersion DataVersion { get; set; }
    }

    /// <summary>
    /// The version a document class is written for, compared against the stored DataVersion.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataVersionAttribute : Attribute
    {
        public DataVersionAttribute(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; }

        public int Minor { get; }
    }
}
