/*
 * Checks a text endpoint for a newer version, downloads the package as a zip into a per-company,
 * per-product folder under common application data, unpacks it there and copies the staged files
 * over the install folder. The steps share the static _webClient and LatestUpdateInfo. CheckUpdate
 * or GetUpdateInfo must fill LatestUpdateInfo before DownloadUpdate reads it, and ExtractUpdate
 * must run after DownloadCompleted and before UpdateApplication or UpdateUpdater. Progress and
 * completion are reported only through the two static events, which are invoked without a null
 * check and so need subscribers before a download starts.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Updater
{
    public static class UpdateHandler
    {
        public static UpdateInfo LatestUpdateInfo;
        private static WebClient _webClient;

        public static event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public static event AsyncCompletedEventHandler DownloadCompleted;

        /// <summary>
        /// Any fetch or parse error is swallowed and reported as false, as is a null result from an
        /// empty response; equal versions also return false, since the comparison is strict.
        /// </summary>
        public static async Task<bool> CheckUpdate(string url, Version currentVersion)
        {
            try
            {
                LatestUpdateInfo = await GetUpdateInfo(url, currentVersion);
                if (LatestUpdateInfo != null)                
                    return (LatestUpdateInfo.LatestVersion > LatestUpdateInfo.CurrentVersion);                
            }
            catch
            {

            }
            return false;
        }

        public static async Task<UpdateInfo> GetUpdateInfo(string url, Version currentVersion)
        {
            UpdateInfo updateInfo = null;
            // The field is assigned so CancelUpdate can reach the client during the fetch; after
            // the using block it still refers to the disposed client.
            using (_webClient = new WebClient())
            {
                _webClient.Encoding = System.Text.Encoding.UTF8;
                var result = await _webClient.DownloadStringTaskAsync(url);
                if (!string.IsNullOrEmpty(result))
                {
                    //version|release date|url de descarga|archivo de setup|release notes inglés|release notes español. Se delimitan con | (pipe)
                    var info = result.Split('|');
                    var version = info[0].Split('.');
                    updateInfo = new UpdateInfo
                    {
                        CurrentVersion = currentVersion,
                        LatestVersion = new Version(int.Parse(version[0]), int.Parse(version[1]), int.Parse(version[2]), int.Parse(version[3])),
                        ReleaseDate = DateTime.Parse(info[1], System.Globalization.CultureInfo.CreateSpecificCulture("es-ES")),
                        BaseUrl = info[2],
                        FileName = info[3],
                        ReleaseNotes = info[4],
                        ReleaseNotesES = info[5],
                    };
                }
            }
            return updateInfo;
        }

        /// <summary>
        /// Wipes and recreates the staging folder so ExtractUpdate extracts into an empty
        /// directory. The download runs asynchronously and this returns at once. The URL is plain
        /// concatenation, so BaseUrl must end with a slash.
        /// </summary>
        public static void DownloadUpdate()
        {
            string programDataFolder = GetProgramDataFolder();
            if (Directory.Exists(programDataFolder))
                Directory.Delete(programDataFolder, true);
            Directory.CreateDirectory(programDataFolder);

            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
            _webClient.DownloadFileCompleted += OnDownloadCompleted;
            _webClient.DownloadFileAsync(new Uri(LatestUpdateInfo.BaseUrl + LatestUpdateInfo.FileName), Path.Combine(programDataFolder, "update.zip"));
        }

        private static void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged(sender, e);
        }

        /// <summary>
        /// The client is disposed here because DownloadUpdate creates it outside a using block. A
        /// cancelled download leaves a partial zip, which is deleted so ExtractUpdate skips it;
        /// errors reach subscribers only through e.Error.
        /// </summary>
        private static void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Cancelled)
            {
                string zipFile = Path.Combine(GetProgramDataFolder(), "update.zip");
                if (File.Exists(zipFile))
                    File.Delete(zipFile);
            }
            DownloadCompleted(sender, e);
        }

        /// <summary>
        /// Cancelling a download still raises DownloadFileCompleted, with Cancelled set.
        /// </summary>
        public static void CancelUpdate()
        {
            if (_webClient != null)
                _webClient.CancelAsync();
        }

        public static void ExtractUpdate()
        {
            string zipFile = Path.Combine(GetProgramDataFolder(), "update.zip");
            if (File.Exists(zipFile))
            {
                // ExtractToDirectory throws if an extracted file already exists. The zip is
                // deleted afterwards so UpdateApplication does not copy it into the install
                // folder.
                ZipFile.ExtractToDirectory(zipFile, GetProgramDataFolder());
                File.Delete(zipFile);
            }
        }

        /// <summary>
        /// Replaces the Updater.exe beside the executing assembly with the staged copy.
        /// File.Replace consumes the staged file and moves the old one to a .updt backup in the
        /// staging folder, and that backup is then deleted on a best-effort basis.
        /// </summary>
        public static void UpdateUpdater()
        {
            string thisFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Updater.exe");
            string updaterFile = Path.Combine(GetProgramDataFolder(), "Updater.exe");
            if (File.Exists(updaterFile))
            {
                string updtFile = updaterFile + ".updt";
                if (File.Exists(updtFile))
                    File.Delete(updtFile);

                File.Replace(updaterFile, thisFile, updtFile, true);
                try
                {
                    File.Delete(updtFile);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Mirrors the staging tree into the install folder by relative path. Files that already
        /// exist are swapped with File.Replace, and new files are moved in after their directory is
        /// created. Names ending in .updt are skipped because they are this loop's own backups.
        /// </summary>
        public static void UpdateApplication()
        {
            var thisFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var appDataFolder = GetProgramDataFolder();
            var allFilesInAppData = Directory.GetFiles(appDataFolder, "*", SearchOption.AllDirectories);
            foreach (string file in allFilesInAppData)
            {
                if (Path.GetExtension(file) != ".updt")
                {
                    var updtFile = file + ".updt";
                    if (File.Exists(updtFile))
                        File.Delete(updtFile);

                    // Removing the staging-root prefix leaves a leading separator, so
                    // staging\sub\a.dll becomes install\sub\a.dll.
                    string thisFile = thisFolder + file.Remove(0, appDataFolder.Length);
                    if (File.Exists(thisFile))
                        File.Replace(file, thisFile, updtFile, true);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(thisFile));
                        File.Move(file, thisFile);
                    }
                    try
                    {
                        File.Delete(updtFile);
                    }
                    catch
                    {

                    }
                }
            }
            // Removing the staging folder and updating the registry are both best effort, and any
            // failure is ignored.
            try
            {
                Directory.Delete(appDataFolder, true);
            }
            catch { }
            try
            {
                // Writes the AppVersion resource as DisplayVersion in both the native and the
                // 32-bit uninstall registry views. A missing key is skipped, and writing under
                // LocalMachine needs administrative rights.
                using (var setupKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Properties.Resources.AppName + "_is1", true))
                    if (setupKey != null)
                        setupKey.SetValue("DisplayVersion", Properties.Resources.AppVersion);
                using (var setupKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + Properties.Resources.AppName + "_is1", true))
                    if (setupKey != null)
                        setupKey.SetValue("DisplayVersion", Properties.Resources.AppVersion);
            }
            catch { }
        }

        public static void CleanUpdateFiles()
        {
            // This is fire-and-forget, so callers cannot tell when or whether the deletion
            // finished.
            Task.Run(() =>
            {
                try
                {
                    Directory.Delete(GetProgramDataFolder(), true);
                }
                catch { }
            });
        }

        private static string _programDataFolder = string.Empty;
        /// <summary>
        /// Computed once and cached. If either assembly attribute is missing, the as-cast yields
        /// null and the lookup throws NullReferenceException.
        /// </summary>
        private static string GetProgramDataFolder()
        {
            if (string.IsNullOrEmpty(_programDataFolder))
            {
                var assembly = Assembly.GetExecutingAssembly();
                var company = (assembly.GetCustomAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute).Company;
                var product = (assembly.GetCustomAttribute(typeof(AssemblyProductAttribute)) as AssemblyProductAttribute).Product;
                _programDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company, product);
            }
            return _programDataFolder;
        }
    }
}
