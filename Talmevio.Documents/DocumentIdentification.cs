/*
 * Recognises file formats by signature: each extension method on a byte array compares the array's
 * leading bytes with a fixed byte sequence.
 */
namespace Talmevio.Documents
{
    public static class DocumentIdentification
    {
        private static readonly byte[] PdfDefinition = { 0x25, 0x50, 0x44, 0x46 };
        private static readonly byte[] JfifDefinition = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46 };

        public static bool IsPdf(this byte[] buffer)
        {
            return Compare(buffer, PdfDefinition);
        }

        public static bool IsJfif(this byte[] buffer)
        {
            return Compare(buffer, JfifDefinition);
        }

        private static bool Compare(byte[] buffer, byte[] definition)
        {
            // A buffer shorter than the signature fails; only the first definition.Length bytes
            // are checked, so any trailing content is ignored.
            if (buffer.Length < definition.Length) return false;

            for (int i = 0; i < definition.Length; i++)
            {
                if (buffer[i] != definition[i]) return false;
            }

            return true;
        }
    }
}
