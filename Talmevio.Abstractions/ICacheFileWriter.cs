/*
 * Contract for reading and writing the whole text of a file by name.
 */
namespace Talmevio.Abstractions
{
    public interface ICacheFileWriter
    {
        string ReadAllText(string filename);

        void WriteAllText(string filename, string contents);
    }
}
