// Stand-in for the PCLAppConfig package, which no registry serves: only the members the phone app
// calls. The settings are read from the App.config that ships beside the running program.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Linq;

namespace PCLAppConfig
{
    /// <summary>
    /// Holds the application settings read from an App.config.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// The &lt;appSettings&gt; entries by key; null until <see cref="Initialise"/> has run.
        /// </summary>
        public static NameValueCollection AppSettings { get; private set; }

        /// <summary>
        /// Reads the &lt;add key=".." value=".."/&gt; entries under
        /// &lt;configuration&gt;&lt;appSettings&gt; from the given App.config stream, which is closed afterwards.
        /// </summary>
        public static void Initialise(Stream configStream)
        {
            if (configStream == null)
                throw new ArgumentNullException(nameof(configStream));

            XDocument document;
            using (configStream)
                document = XDocument.Load(configStream);

            var settings = new NameValueCollection();
            var appSettings = document.Root?.Element("appSettings");
            if (appSettings != null)
            {
                foreach (var add in appSettings.Elements("add"))
                {
                    var key = (string)add.Attribute("key");
                    if (key != null)
                        settings[key] = (string)add.Attribute("value");
                }
            }
            AppSettings = settings;
        }
    }
}
