using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Describes a versioned file that is named "version.name" or "os.version.name".
    /// </summary>
    public class BinaryFile
    {
        public string Url { get; set; }
        public string Filename { get; set; }
        public int Version { get; set; }
        public OSPlatform Platform { get; set; }

        /// <summary>
        /// Use this to get a file that is stored locally (in the servers TALMEVIO/Resources)
        /// If the file does not exist, this method returns null
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static BinaryFile FromPath(string path)
        {
            try
            {
                // Returns null when the path has no file name.
                if (!GetFileNameArray(path, out var nameParts)) return null;

                // versioning is supported only when the filename is split by dots
                if (nameParts.Length < 2)
                    return null;

                // "12.runner.exe" gives version 12 and filename "runner.exe". A first part that is
                // not an integer throws, and the catch turns that into null.
                return new BinaryFile
                {
                    Filename = string.Join(".", nameParts.Skip(1)),
                    Version = int.Parse(nameParts[0]),
                    Platform = ClientComputer.GetPlatform(),
                };
            }
            catch
            {
                // Any parse failure means the file does not follow the naming scheme.
                return null;
            }
        }

        /// <summary>
        /// This method should be used when the binaryFile is stored at the webserver.
        /// When this method is called, the client will be asked to GET the "Uri".
        /// The filename returned is the name which the file should have when downloaded at the client
        /// 
        /// If the file doesnt exist, this method returns null
        /// </summary>
        /// <param name="path">Path to the file that should be returned</param>
        /// <returns>Null if the file doesnt exist / BinaryFile if it does</returns>
        public static BinaryFile FromPathWithOs(string path)
        {
            try
            {
                if(!GetFileNameArray(path, out var nameParts))return null;

                // versioning is supported only when the filename is split by dots
                if (nameParts.Length < 3)
                    return null;

                // "win.7.setup.exe" gives Windows, version 7 and filename "setup.exe". Url keeps
                // the full stored name the client will request.
                return new BinaryFile
                {
                    Filename = string.Join(".", nameParts.Skip(2)),
                    Url = Path.GetFileName(path),
                    Version = int.Parse(nameParts[1]),
                    Platform =  ClientComputer.GetPlatform(nameParts[0])
                };
            }
            catch
            {
                return null;
            }
        }

        private static bool GetFileNameArray(string path, out string[] nameParts)
        {
            var filename = Path.GetFileName(path);
            if (filename == null)
            {
                nameParts = null;
                return false;
            }

            nameParts = filename.Split('.');
            return true;
        }

        /// <summary>
        /// Extracts all files of a certain file structure and returns the file that begins with the latest version
        /// Example of the filestructure "*.talmevio-win-x64.exe"
        /// </summary>
        /// <param name="path">The file structure that files should be sought for</param>
        /// <returns>The latest version of that file - null if, the file is not found</returns>
        public static string GetLatest(string path)
        {
            // Takes a pattern path and returns the highest-sorted file matching "*.<name>" in its
            // folder.
            var dir = Path.GetDirectoryName(path);
            // Directory.Exists returns false for null, so a path with no folder returns null here
            // and never reaches the throw below.
            if (!Directory.Exists(dir)) return null;
            
            if (dir == null) throw new ArgumentNullException(nameof(path),"Folder is missing");
            
            var filter = "*." + Path.GetFileName(path);

            // The order is by string, so "9.x" sorts above "10.x"; versions need equal digit
            // counts to compare correctly.
            return Directory.EnumerateFiles(dir, filter).OrderByDescending(s => s).FirstOrDefault();
        }
    }
}
