/*
 * Tests UpdateHandler against a local HTTP server that serves byte arrays by request path. The
 * tests cover reading the pipe-separated update line; getting false for the same version, a
 * malformed answer or an unreachable server; downloading a zip and applying it over the installed
 * files; and removing a leftover update folder. UpdateHandler keeps its state in statics
 * (LatestUpdateInfo and the download events), so tests set that state directly and detach their
 * handlers in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Updater;
using Xunit;

namespace ZalveRex.Tests
{
    public class UpdateHandlerTests
    {
        /// <summary>
        /// This is UpdateHandler's working folder. Both the apply test and the cleanup test expect
        /// it to be gone afterwards.
        /// </summary>
        private static readonly string UpdateFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalveRex", "ZalveRex Updater");

        [Fact]
        public async Task CheckUpdateFindsANewerVersion()
        {
            using (var server = new UpdateServer())
            {
                // The fields in order are version, release date written day first, base URL, file
                // name, the notes read into ReleaseNotes and the notes read into ReleaseNotesES.
                // The semicolon inside the notes is kept as plain text.
                server.Files["/latest"] = Encoding.UTF8.GetBytes("2.1.0.0|24/12/2026|http://127.0.0.1/files/|setup.zip|Faster;Smaller|Más rápido");

                Assert.True(await UpdateHandler.CheckUpdate(server.Url + "latest", new Version(1, 0, 0, 0)));
                var info = UpdateHandler.LatestUpdateInfo;
                Assert.Equal(new Version(1, 0, 0, 0), info.CurrentVersion);
                Assert.Equal(new Version(2, 1, 0, 0), info.LatestVersion);
                Assert.Equal(new DateTime(2026, 12, 24), info.ReleaseDate);
                Assert.Equal("http://127.0.0.1/files/", info.BaseUrl);
                Assert.Equal("setup.zip", info.FileName);
                Assert.Equal("Faster;Smaller", info.ReleaseNotes);
                Assert.Equal("Más rápido", info.ReleaseNotesES);
            }
        }

        [Fact]
        public async Task CheckUpdateIsFalseForTheRunningVersionABadAnswerOrNoServer()
        {
            // Serving the running assembly's own version means the offered update is not newer.
            var running = typeof(MainWindowViewModel).Assembly.GetName().Version;
            string url;
            using (var server = new UpdateServer())
            {
                url = server.Url;
                server.Files["/latest"] = Encoding.UTF8.GetBytes(running + "|01/02/2026|http://127.0.0.1/|setup.zip|Notes|Notas");
                server.Files["/bad"] = Encoding.UTF8.GetBytes("not an update line");

                Assert.False(await UpdateHandler.CheckUpdate(url + "latest", running));
                // A line without the expected fields gives false rather than throwing.
                Assert.False(await UpdateHandler.CheckUpdate(url + "bad", running));
            }
            // The server has been disposed and its listener closed, so this request cannot connect
            // and must still return false.
            Assert.False(await UpdateHandler.CheckUpdate(url + "latest", running));
        }

        [Fact]
        public async Task DownloadedUpdateReplacesTheInstalledFiles()
        {
            // The target file lies beside the Updater assembly, where the update is applied.
            // added.txt checks that a subfolder inside the zip is created.
            var installed = Path.Combine(Path.GetDirectoryName(typeof(UpdateHandler).Assembly.Location), "update-test.txt");
            var added = Path.Combine(Path.GetDirectoryName(installed), "update-test", "added.txt");
            File.WriteAllText(installed, "old");
            var progress = 0;
            var completed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            DownloadProgressChangedEventHandler onProgress = (s, e) => Interlocked.Increment(ref progress);
            // The completion source turns the completion event into a task the test can await.
            AsyncCompletedEventHandler onCompleted = (s, e) => completed.TrySetResult(e);
            UpdateHandler.DownloadProgressChanged += onProgress;
            UpdateHandler.DownloadCompleted += onCompleted;
            try
            {
                using (var server = new UpdateServer())
                {
                    server.Files["/files/setup.zip"] = Zip("update-test.txt", "new", "update-test/added.txt", "added");
                    // LatestUpdateInfo is set by hand; the file is fetched from BaseUrl followed
                    // by FileName.
                    UpdateHandler.LatestUpdateInfo = new UpdateInfo { BaseUrl = server.Url + "files/", FileName = "setup.zip" };

                    UpdateHandler.DownloadUpdate();
                    // The wait is capped at ten seconds, so a missing completion event fails the
                    // test instead of hanging it.
                    Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(10000)));
                    var result = await completed.Task;
                    Assert.Null(result.Error);
                    Assert.False(result.Cancelled);
                }
                Assert.True(progress > 0);

                // Extracting and then applying follow a finished download, in that order.
                UpdateHandler.ExtractUpdate();
                UpdateHandler.UpdateApplication();

                Assert.Equal("new", File.ReadAllText(installed));
                Assert.Equal("added", File.ReadAllText(added));
                Assert.False(Directory.Exists(UpdateFolder));
            }
            finally
            {
                UpdateHandler.DownloadProgressChanged -= onProgress;
                UpdateHandler.DownloadCompleted -= onCompleted;
                File.Delete(installed);
                if (Directory.Exists(Path.GetDirectoryName(added)))
                    Directory.Delete(Path.GetDirectoryName(added), true);
            }
        }

        [Fact]
        public async Task LeftoverUpdateFilesAreRemoved()
        {
            Directory.CreateDirectory(UpdateFolder);
            File.WriteAllText(Path.Combine(UpdateFolder, "update.zip"), "partial");

            UpdateHandler.CleanUpdateFiles();

            // The folder may still exist when the call returns, so the test polls up to 100 times
            // at 50 ms, about five seconds in all.
            for (var i = 0; i < 100 && Directory.Exists(UpdateFolder); i++)
                await Task.Delay(50);
            Assert.False(Directory.Exists(UpdateFolder));
        }

        /// <summary>
        /// Builds a zip in memory from alternating entry names and contents. The archive is
        /// disposed before ToArray so its central directory is written into the stream.
        /// </summary>
        private static byte[] Zip(params string[] namesAndContents)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                    for (var i = 0; i < namesAndContents.Length; i += 2)
                        using (var writer = new StreamWriter(archive.CreateEntry(namesAndContents[i]).Open()))
                            writer.Write(namesAndContents[i + 1]);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// An update server on 127.0.0.1 that answers each path with its bytes, or 404.
        /// </summary>
        private sealed class UpdateServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public readonly string Url;

            public UpdateServer()
            {
                // Binding to port 0 lets the system choose a free port. The probe then releases
                // that port, and the HttpListener prefix takes it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Serve runs in the background until Dispose closes the listener.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContextAsync throw, which ends the loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch { return; }
                    byte[] body;
                    // Matching uses only the path, so any query string is ignored.
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // An unknown path gets a 404 with an empty body.
                        context.Response.StatusCode = 404;
                    }
                    // Closing the response sends it. Requests are handled one at a time.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
