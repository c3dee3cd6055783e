using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The program's settings, an XML file under %AppData%\TelvoZo\Egcobox: the activation the
    /// licence server granted, the start of the trial, the recently used files (newest first), the
    /// number of starts and whether the survey was offered, and the addresses of the licence server
    /// and of the update feed. Each change loads the file, changes it and saves it at once, so
    /// changes made elsewhere (e.g. a trial started by the licence dialog) are never overwritten.
    /// </summary>
    public class ProgramSettings
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ProgramSettings));

        /// <summary>
        /// The settings file; tests point it at a file of their own.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelvoZo", "Egcobox", "Settings.xml");

        public string Activation { get; set; }
        public DateTime? TrialStart { get; set; }
        public List<string> RecentFiles { get; set; } = new List<string>();
        public int StartCount { get; set; }
        public bool SurveyShown { get; set; }

        /// <summary>
        /// Addresses of the licence server and of the update feed, set by the program and not kept
        /// in the user's file, so no edit of that file names another server; when unset, the
        /// stand-ins copied beside the program are used.
        /// </summary>
        public static string LicenceServerUrl { get; set; }
        public static string UpdateFeedUrl { get; set; }

        public static Uri LicenceServerUri => new Uri(LicenceServerUrl ?? Beside("LicenceServer", "registration.xml"));
        public static Uri UpdateFeedUri => new Uri(UpdateFeedUrl ?? Beside("UpdateFeed", "appcast.xml"));

        public static ProgramSettings Load()
        {
            if (!File.Exists(FilePath))
            {
                return new ProgramSettings();
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (ProgramSettings)serializer.Deserialize(stream);
            }
        }

        public static void Change(Action<ProgramSettings> change)
        {
            ProgramSettings settings = Load();
            change(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
            {
                serializer.Serialize(stream, settings);
            }
        }

        /// <summary>
        /// Reads an XML answer from a file, http or https address.
        /// </summary>
        internal static XElement Request(Uri uri)
        {
            using (WebResponse response = WebRequest.Create(uri).GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                return XElement.Load(stream);
            }
        }

        /// <summary>
        /// Asks the licence server with the given query and reads its XML answer.
        /// </summary>
        internal static XElement AskLicenceServer(string query)
        {
            var address = new UriBuilder(LicenceServerUri) { Query = query };
            return Request(address.Uri);
        }

        private static string Beside(string folder, string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, file);
        }
    }
}
