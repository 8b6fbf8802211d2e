// Stand-in for the PCLAppConfig package, which no registry serves: the App.config stream, opened
// from the folder of the running program, where the app's App.config is copied.
using System;
using System.IO;

namespace PCLAppConfig.FileSystemStream
{
    /// <summary>
    /// Opens the App.config that ships beside the app.
    /// </summary>
    public static class PortableStream
    {
        private const string FileName = "App.config";

        /// <summary>
        /// A new read stream on App.config in <see cref="AppContext.BaseDirectory"/>; throws
        /// <see cref="FileNotFoundException"/> when the file is not there.
        /// </summary>
        public static Stream Current
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, FileName);
                if (!File.Exists(path))
                    throw new FileNotFoundException("The App.config that ships with the app was not found.", path);
                return File.OpenRead(path);
            }
        }
    }
}
