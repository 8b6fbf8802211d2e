/*
 * Reads the embedded licenses.json resource once, when the object is constructed. It parses the
 * text into License objects, sorts them by Title and keeps the result in _licenses. Licenses then
 * returns that same cached list on every read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Client.Mobile.Models;

namespace Client.Mobile.ViewModels
{
    public class LicensesViewModel : ILicencesViewModel
    {
        public LicensesViewModel()
        {
            LoadLicensesFile();
        }

        private List<License> _licenses;

        private void LoadLicensesFile()
        {
            var assembly = typeof(LicensesViewModel).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("Client.Mobile.licenses.json");
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            // Replace \t with "" as it completely breaks anything that uses Json Serialization.
            text = text.Replace("\\t", "");
            // OrderBy applies the default comparer to Title and ToList materializes the sorted
            // result, so nothing is re-sorted later.
            _licenses = JsonConvert.DeserializeObject<List<License>>(text).OrderBy(license => license.Title).ToList();
        }
        public IEnumerable<License> Licenses => _licenses;
    }
}
