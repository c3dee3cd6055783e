using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Xml.Linq;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Reads the update feed named in the settings, e.g.
    /// &lt;appcast&gt;&lt;version&gt;2.1.0&lt;/version&gt;&lt;link&gt;...&lt;/link&gt;&lt;notes&gt;...&lt;/notes&gt;&lt;/appcast&gt;,
    /// and offers the update when its version is newer than the program's.
    /// </summary>
    public class UpdateInfoDialogViewModel
    {
        public UpdateInfoDialogViewModel()
        {
            CurrentVersion = typeof(UpdateInfoDialogViewModel).Assembly.GetName().Version;
            UpdateCommand = new RelayCommand(p => Process.Start(DownloadUrl), p => IsUpdateAvailable);
            try
            {
                XElement feed = ProgramSettings.Request(ProgramSettings.UpdateFeedUri);
                AvailableVersion = new Version((string)feed.Element("version"));
                DownloadUrl = (string)feed.Element("link");
                ReleaseNotes = (string)feed.Element("notes");
            }
            catch (Exception ex)
            {
                // An unreachable or unreadable feed offers no update; the program runs on.
                Trace.TraceWarning("Update feed not read: " + ex.Message);
            }
        }

        public Version CurrentVersion { get; }
        public Version AvailableVersion { get; }
        public string DownloadUrl { get; }
        public string ReleaseNotes { get; }
        public bool IsUpdateAvailable => AvailableVersion != null && DownloadUrl != null && AvailableVersion > CurrentVersion;

        /// <summary>
        /// Opens the download link.
        /// </summary>
        public ICommand UpdateCommand { get; }
    }
}
