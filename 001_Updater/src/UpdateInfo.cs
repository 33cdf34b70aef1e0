/*
 * Holds one parsed update record from GetUpdateInfo, pairing the installed and remote versions for
 * CheckUpdate's comparison, plus the download location and the release notes.
 */
namespace Updater
{
    using System;

    public class UpdateInfo
    {
        public Version CurrentVersion { get; set; }
        public Version LatestVersion { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string BaseUrl { get; set; }
        public string FileName { get; set; }
        public string ReleaseNotes { get; set; }
        public string ReleaseNotesES { get; set; }
    }
}
