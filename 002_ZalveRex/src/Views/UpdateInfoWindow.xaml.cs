/*
 * Code-behind for the update dialog. It shows the latest version and its release notes from
 * UpdateHandler.LatestUpdateInfo, which must already be filled. If the user accepts, it downloads
 * with live progress, extracts the update and relaunches this executable elevated with the
 * "update" argument. The window closes once the download ends or the user declines.
 */
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Reflection;
using System.Net;
using System.ComponentModel;
using Updater;

namespace ZalveRex.Views
{
    /// <summary>
    /// Interaction logic for UpdateInfoWindow.xaml
    /// </summary>
    public partial class UpdateInfoWindow : MetroWindow
    {
        public UpdateInfoWindow()
        {
            InitializeComponent();
            tblkHeader.Text = tblkHeader.Text.Replace("$latestversion$", UpdateHandler.LatestUpdateInfo.LatestVersion.Major + "." + UpdateHandler.LatestUpdateInfo.LatestVersion.Minor + "." + UpdateHandler.LatestUpdateInfo.LatestVersion.Build);

            // Release notes separate their lines with semicolons, and these are turned into line
            // breaks. A Spanish UI culture gets the Spanish notes instead.
            tbReleaseNotes.Text = UpdateHandler.LatestUpdateInfo.ReleaseNotes.Replace(";", System.Environment.NewLine);
            // Get the current ui culture
            if(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es")
                tbReleaseNotes.Text = UpdateHandler.LatestUpdateInfo.ReleaseNotesES.Replace(";", System.Environment.NewLine);
        }

        private void Update(object sender, RoutedEventArgs e)
        {
            grdUpdateInfo.Visibility = Visibility.Collapsed;
            stkDownloadUpdate.Visibility = Visibility.Visible;
            // Handlers are attached just before the download starts and removed in
            // OnDownloadCompleted, so a later download does not update this closed window.
            UpdateHandler.DownloadProgressChanged += OnDownloadProgressChanged;
            UpdateHandler.DownloadCompleted += OnDownloadCompleted;
            UpdateHandler.DownloadUpdate();
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            uint bytesPerMegabyte = 1024 * 1024;

            // Sizes under 1 MiB are shown in whole KB, so 250000 of 500000 bytes reads "244/488
            // KB". Larger sizes use one decimal of MB, so 1572864 of 3145728 reads "1.5/3 MB".
            if (e.TotalBytesToReceive < bytesPerMegabyte)
            {
                tblkBytes.Text = (e.BytesReceived / 1024) + "/" + (e.TotalBytesToReceive / 1024) + " KB";
            }
            else
            {
                tblkBytes.Text = (e.BytesReceived / (float)bytesPerMegabyte).ToString("0.#") + "/" +
                    (e.TotalBytesToReceive / (float)bytesPerMegabyte).ToString("0.#") + " MB";
            }

            pbDownload.Value = e.ProgressPercentage;
        }

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            UpdateHandler.DownloadProgressChanged -= OnDownloadProgressChanged;
            UpdateHandler.DownloadCompleted -= OnDownloadCompleted;

            // The update is extracted and applied only when the download neither was cancelled nor
            // failed.
            if (e.Cancelled == false && e.Error == null)
            {
                UpdateHandler.ExtractUpdate();
                Process p = new Process();
                p.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
                p.StartInfo.Arguments = "update";
                // The "runas" verb asks for elevation, and the relaunched instance sees "update"
                // and starts the updater.
                p.StartInfo.Verb = "runas";
                try
                {
                    p.Start();
                }
                catch (Win32Exception)
                {
                    // The user declined the elevation prompt: the update is not applied.
                }
            }
            // Reached on success, failure or cancellation alike.
            this.Close();
        }

        private void DontUpdate(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelUpdate(object sender, RoutedEventArgs e)
        {
            // Only asks the handler to stop the download, and the window itself is closed by
            // OnDownloadCompleted.
            UpdateHandler.CancelUpdate();
        }
    }
}
