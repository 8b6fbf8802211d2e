/*
 * Holds optional document settings and counts; each is nullable so an unset value stays distinct
 * from zero or false.
 */
namespace Talmevio.Documents
{
    public class DocumentProperties
    {
        public int? PagesColor { get; set; }

        public int? PagesMonochrome { get; set; }

        public bool? Duplex { get; set; }

        public int? Copies { get; set; }

        public long? Size { get; set; }

        public bool? Collate { get; set; }
    }
}
