/*
 * Turns a launch URL into an action. The action can open a shell location, start a program, put
 * the machine to sleep or hibernate it, or run a user shortcut by its id. HandleUrl calls
 * ReadCommand, which maps the first path segment after "//" to a Command holding a Response and
 * launch details. HandleUrl then either brings an existing process forward or starts a new one,
 * and afterwards closes the main window unless the URL asked to keep it. Registration of the URL
 * scheme runs across two processes. CheckProtocolRegistration starts this executable elevated with
 * "registerprotocol" and waits on the "ProtocolRegistration" named pipe. There, RegisterProtocol
 * writes the registry keys and reports back one line for success or failure. On success, the
 * executable's path is stored in settings so the user is not asked again.
 */
using Microsoft.Win32;
using ZalveRex.Controls;
using ZalveRex.Models;
using ZalveRex.Properties;
using ZalveRex.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace ZalveRex
{
    public static class UrlProtocolHandler
    {
        #region API Calls

        /// <summary>
        /// Win32 ShowWindow command values. 4 shows the window at its last size and position
        /// without activating it; 8 shows it in its current state without activating it.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOWNA = 8;

        /// <summary>
        /// Returns true when the window is minimized. It decides which ShowWindow value is used.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion API Calls

        #region Public Methods

        public static void HandleUrl(string url, Shortcuts shortcuts)
        {
            var command = ReadCommand(url, shortcuts);
            // NotRecognized, IncorrectId and Ok are reported or acted on here. Handled and
            // KeepWindowOpen need nothing more and fall through to the close check below.
            if (command.Response == CommandResponse.NotRecognized)
            {
                MetroMessageBox.Show(string.Format(Resources.CommandNotRecognized, url), "ZalveRex");
            }
            else if (command.Response == CommandResponse.IncorrectId)
            {
                // Shows the id that matched no custom shortcut; it is empty when the URL gave
                // none.
                MetroMessageBox.Show(Resources.IncorrectId + " " + command.ShortcutId, "ZalveRex");
            }
            else if (command.Response == CommandResponse.Ok)
            {
                bool activationRequired = true;
                // ProcessName is set only for single-instance file shortcuts. If any process with
                // that name exists, the first match's main window is brought forward instead of
                // starting another copy.
                if (!string.IsNullOrEmpty(command.ProcessName))
                {
                    var processes = Process.GetProcessesByName(command.ProcessName);
                    if (processes.Length > 0)
                    {
                        // A minimized window is restored without activation; any other window is
                        // shown in its current state. SetForegroundWindow then gives it focus.
                        if (IsIconic(processes[0].MainWindowHandle))
                        {
                            ShowWindow(processes[0].MainWindowHandle, SW_SHOWNOACTIVATE);
                        }
                        else
                        {
                            ShowWindow(processes[0].MainWindowHandle, SW_SHOWNA);
                        }
                        SetForegroundWindow(processes[0].MainWindowHandle);
                        activationRequired = false;
                    }
                }
                if (activationRequired)
                {
                    try
                    {
                        // An empty FileName means a shortcut that is not a file, such as a folder.
                        // Its path is handed to Process.Start(string) on its own, so the shell
                        // opens it.
                        if (string.IsNullOrEmpty(command.FileName))
                        {
                            Process.Start(command.WorkingDirectory);
                        }
                        else
                        {
                            // Built-in commands leave WorkingDirectory null and give a bare name
                            // such as cmd.exe or a full library file path. File shortcuts give the
                            // file name and its folder separately, and the process starts in that
                            // folder.
                            var psi = new ProcessStartInfo();
                            psi.WorkingDirectory = command.WorkingDirectory;
                            psi.FileName = command.FileName;
                            psi.Arguments = command.FileArguments;
                            // The "runas" verb asks for elevation. It is only applied when the OS
                            // reports major version 6 or higher; below that, the program starts
                            // without it.
                            if (command.RunAsAdmin && Environment.OSVersion.Version.Major >= 6)
                                psi.Verb = "runas";
                            Process.Start(psi);
                        }
                    }
                    catch (Exception e)
                    {
                        // Builds diagnostics for the failed launch. It rebuilds the full path, for
                        // example WorkingDirectory "C:\Tools" plus FileName "app.exe" gives
                        // "C:\Tools\app.exe". A null WorkingDirectory becomes empty, so a bare
                        // "cmd.exe" stays as it is.
                        string debug = string.Empty;
                        string filePath = string.IsNullOrEmpty(command.FileName) ? command.WorkingDirectory : Path.Combine(command.WorkingDirectory ?? string.Empty, command.FileName);
                        try
                        {
                            // Opening and immediately disposing only probes whether the file can
                            // be read. If the probe fails, its message, its exception type and the
                            // launch's HResult are appended to the report.
                            File.OpenRead(filePath).Dispose();
                        }
                        catch (Exception ex)
                        {
                            debug = ex.Message + "\n" + ex.GetType().FullName + "\n" + e.HResult;
                        }
                        MetroMessageBox.Show(e.Message + "\n" + filePath + " " + command.FileArguments + "\n\n" + e.GetType().FullName + "\n" + e.HResult + "\n\n" + debug, "ZalveRex");
                    }
                }
            }
            // Only the "launcher" URL yields KeepWindowOpen. Every other URL closes the main
            // window once handled, including unrecognized ones and failed launches.
            if (command.Response != CommandResponse.KeepWindowOpen)
            {
                // The cast throws if the current main window is not a MainWindow. ProgramaticClose
                // is set before Close is called.
                var mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                mainWindow.ProgramaticClose = true;
                System.Windows.Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Offers to register the URL scheme and, if accepted, waits for the elevated child process
        /// to report back. It blocks on the pipe until the child connects, so it returns only after
        /// the child answers, or straight away if the user says no or declines elevation.
        /// </summary>
        public static void CheckProtocolRegistration(Window owner)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // When unins000.exe sits next to the executable, the method returns at once without
            // checking or prompting.
            if (File.Exists(Path.Combine(Path.GetDirectoryName(executingAssembly.Location), "unins000.exe")))
                return;
            // Asks only when the stored path differs from where this executable now runs, as on
            // first use or after the file has moved. A successful registration stores the current
            // path, which stops the prompt from coming back.
            if (Properties.Settings.Default.ApplicationPath != executingAssembly.Location &&
                MetroMessageBox.Show(owner, Resources.UrlProtocolRegistration, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var proc = new Process();
                proc.StartInfo.FileName = executingAssembly.Location;
                proc.StartInfo.Arguments = "registerprotocol";
                proc.StartInfo.Verb = "runas";
                try
                {
                    proc.Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The user declined the elevation prompt: the protocol stays unregistered.
                    return;
                }

                // The server is created after the child has started. The child's Connect with no
                // timeout waits until the pipe exists, so the order in which they come up does not
                // matter. WaitForConnection blocks the calling thread until the child connects.
                NamedPipeServerStream pipeServer = new NamedPipeServerStream("ProtocolRegistration");
                pipeServer.WaitForConnection();
                using (StreamReader sr = new StreamReader(pipeServer))
                {
                    string response;
                    do
                    {
                        // Reads lines until one is exactly "ProtocolRegistered" or one starts with
                        // "RegistrationError". Any other line is ignored.
                        response = sr.ReadLine();
                        if (response == "ProtocolRegistered")
                        {
                            MetroMessageBox.Show(owner, Resources.UrlProtocolRegistered);
                            // Saving the executable's path is what lets later runs skip the
                            // registration prompt.
                            Properties.Settings.Default.ApplicationPath = executingAssembly.Location;
                            Properties.Settings.Default.Save();
                            return;
                        }
                    }
                    while (!response.StartsWith("RegistrationError"));
                    // Strips the "RegistrationError " prefix and turns each ";" back into a line
                    // break. For example, "RegistrationError Access denied;at X" is shown as
                    // "Access denied" and "at X" on two lines.
                    MetroMessageBox.Show(owner, string.Format(Resources.UrlProtocolNotRegistered, response.Remove(0, "RegistrationError ".Length).Replace(";", "\r\n")));
                }
            }
        }

        /// <summary>
        /// Runs in the elevated child started with "registerprotocol". It connects to the parent's
        /// pipe, writes the scheme keys under HKEY_LOCAL_MACHINE\Software\Classes, and reports
        /// exactly one line. It then closes its own main window whether or not the registration
        /// worked.
        /// </summary>
        public static void RegisterProtocol()
        {
            NamedPipeClientStream pipeClient = new NamedPipeClientStream("ProtocolRegistration");
            pipeClient.Connect();
            var executingAssembly = Assembly.GetExecutingAssembly();
            using (StreamWriter pipeWriter = new StreamWriter(pipeClient))
            {
                try
                {
                    // Each key is created first and then reopened with write access, because the
                    // values are set on the reopened key. The empty "URL Protocol" value marks the
                    // key as a URL scheme for the Windows shell.
                    var classesKey = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Classes", true);
                    classesKey.CreateSubKey("sdlauncher");
                    var protocolKey = classesKey.OpenSubKey("sdlauncher", true);
                    protocolKey.SetValue(null, "URL:ZalveRex protocol");
                    protocolKey.SetValue("URL Protocol", "");
                    protocolKey.CreateSubKey("DefaultIcon");
                    protocolKey.OpenSubKey("DefaultIcon", true).SetValue(null, executingAssembly.Location);
                    protocolKey.CreateSubKey("shell");
                    var shellKey = protocolKey.OpenSubKey("shell", true);
                    shellKey.CreateSubKey("open");
                    var openKey = shellKey.OpenSubKey("open", true);
                    openKey.CreateSubKey("command");
                    // The open command is the quoted executable path followed by a quoted "%1".
                    // The whole URL therefore reaches this program as one argument; for example,
                    // an executable at C:\Apps\x.exe gives "C:\Apps\x.exe" "%1".
                    openKey.OpenSubKey("command", true).SetValue(null, "\"" + executingAssembly.Location + "\" \"%1\"");
                    
                    // Flushing sends the line before the writer and pipe are disposed, while the
                    // parent is waiting on ReadLine.
                    pipeWriter.WriteLine("ProtocolRegistered");
                    pipeWriter.Flush();
                }
                catch (Exception ex)
                {
                    // Protocol registration failed. Notify the main instance so it can report it to the user.
                    pipeWriter.WriteLine("RegistrationError " + ex.Message + ";" + ex.StackTrace.Replace("\r\n", ";"));
                    // Line breaks in the stack trace were replaced with ";" so the whole report
                    // arrives as the single line the parent reads. CheckProtocolRegistration turns
                    // them back into line breaks.
                    pipeWriter.Flush();
                }
                finally
                {
                    // Closes the child's main window whether registration succeeded or failed,
                    // ending its UI once the report has been sent.
                    var mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                    mainWindow.ProgramaticClose = true;
                    System.Windows.Application.Current.MainWindow.Close();
                }
            }
        }

        #endregion Public Methods
        #region Private Methods

        private static Command ReadCommand(string url, Shortcuts shortcuts)
        {
            var command = new Command() { Response = CommandResponse.Ok };
            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // A URL without "//" leaves an array with one empty string, which falls to default and
            // becomes NotRecognized. Matching is case-sensitive, so "Cmd" is not recognized.
            var urlParts = url.Split(new string[] { "//" }, StringSplitOptions.None);
            urlParts = urlParts.Length > 1 ? urlParts[1].Split('/') : new string[] { string.Empty };
            switch (urlParts[0])
            {
                // The only case that keeps the main window open. Nothing is launched.
                case "launcher":
                    command.Response = CommandResponse.KeepWindowOpen;
                    break;

                #region System Commands

                // Most system entries start explorer.exe with a "shell:::" class identifier
                // argument. The identifiers are passed through exactly as written.
                case "actioncenter":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{BB64F8A7-BEE7-4E1A-AB8D-7D8273F7FDB6}";
                    break;

                case "computer":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
                    break;

                case "controlpanel":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{26EE0668-A00A-44D7-9371-BEB064C98683}";
                    break;

                case "controlpanelicons":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{21EC2020-3AEA-1069-A2DD-08002B30309D}";
                    break;

                case "devicemanager":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{74246bfc-4c96-11d0-abef-0020af6b0b7a}";
                    break;

                case "devices":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{A8A91A66-3A7D-4424-8D24-04E180695C7A}";
                    break;

                case "display":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{C555438B-3C23-4769-A71F-B6D3D9B6053A}";
                    break;

                // Library entries open a .library-ms file under the roaming application data
                // folder directly, rather than going through explorer.exe.
                case "documentslibrary":
                    command.FileName = Path.Combine(appdata, "Microsoft\\Windows\\Libraries\\Documents.library-ms");
                    break;

                case "libraries":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{031E4825-7B94-4dc3-B131-E946B44C8DD5}";
                    break;

                case "musiclibrary":
                    command.FileName = Path.Combine(appdata, "Microsoft\\Windows\\Libraries\\Music.library-ms");
                    break;

                case "network":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";
                    break;

                case "pictureslibrary":
                    command.FileName = Path.Combine(appdata, "Microsoft\\Windows\\Libraries\\Pictures.library-ms");
                    break;

                case "power":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{025A5937-A6BE-4686-A844-36FE4BEC8B6D}";
                    break;

                case "printers":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{2227A280-3AEA-1069-A2DE-08002B30309D}";
                    break;

                case "programs":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{7b81be6a-ce2b-4676-a29e-eb907a5126c5}";
                    break;

                case "recyclebin":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{645FF040-5081-101B-9F08-00AA002F954E}";
                    break;

                case "run":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{2559a1f3-21d7-11d4-bdaf-00c04f60b9f0}";
                    break;

                case "searchfiles":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{2559a1f0-21d7-11d4-bdaf-00c04f60b9f0}";
                    break;

                case "skydrivefolder":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{8E74D236-7F35-4720-B138-1FED0B85EA75}";
                    break;

                case "useraccounts":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{60632754-c523-4b62-b45c-4172da012619}";
                    break;

                case "videoslibrary":
                    command.FileName = Path.Combine(appdata, "Microsoft\\Windows\\Libraries\\Videos.library-ms");
                    break;

                case "windefender":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{D8559EB9-20C0-410E-BEDA-7ED416AECC2A}";
                    break;

                case "winfirewall":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{4026492F-2F69-46B8-B9BF-5654FC07E423}";
                    break;

                case "winupdate":
                    command.FileName = "explorer.exe";
                    command.FileArguments = "shell:::{36eef7db-88ad-4e81-ad49-0e313f0c35f8}";
                    break;

                #endregion System Commands

                #region Miscellaneous Executables

                // Plain executable names. There is no working directory, so the name is resolved
                // when the process starts.
                case "calculator":
                    command.FileName = "calc.exe";
                    break;

                case "cmd":
                    command.FileName = "cmd.exe";
                    break;

                // RunAsAdmin makes HandleUrl add the "runas" verb, on OS major version 6 or
                // higher.
                case "cmdadmin":
                    command.FileName = "cmd.exe";
                    command.RunAsAdmin = true;
                    break;

                case "notepad":
                    command.FileName = "notepad.exe";
                    break;

                case "paint":
                    command.FileName = "mspaint.exe";
                    break;

                case "regedit":
                    command.FileName = "regedit.exe";
                    break;

                case "taskmanager":
                    command.FileName = "taskmgr.exe";
                    break;

                #endregion Miscellaneous Executables

                #region System Actions

                // Power actions run shutdown.exe with fixed arguments. They go through the normal
                // launch path, so the window still closes afterwards.
                case "shutdown":
                    command.FileName = "shutdown.exe";
                    command.FileArguments = "-s -hybrid -t 0 -d u:0:0";
                    break;

                case "restart":
                    command.FileName = "shutdown.exe";
                    command.FileArguments = "-r -t 0 -d u:0:0";
                    break;

                case "logout":
                    command.FileName = "shutdown.exe";
                    command.FileArguments = "-l";
                    break;

                // Sleep and hibernate happen right here during parsing rather than by starting a
                // process. A failure shows a message naming the command. Handled means HandleUrl
                // does nothing more than close the window.
                case "sleep":
                    if (!System.Windows.Forms.Application.SetSuspendState(PowerState.Suspend, false, false))
                    {
                        MetroMessageBox.Show(string.Format(Resources.CouldNotSleep, urlParts[0]), "ZalveRex");
                    }
                    command.Response = CommandResponse.Handled;
                    break;

                case "hibernate":
                    if (!System.Windows.Forms.Application.SetSuspendState(PowerState.Hibernate, false, false))
                    {
                        MetroMessageBox.Show(string.Format(Resources.CouldNotHibernate, urlParts[0]), "ZalveRex");
                    }
                    command.Response = CommandResponse.Handled;
                    break;

                #endregion System Actions
                // The second segment is the id. A missing segment gives an empty id, which is
                // searched for like any other. The first shortcut with an exactly equal Id is
                // used.
                case "runid":
                    Models.Shortcut shortcut = null;
                    command.ShortcutId = urlParts.Length > 1 ? urlParts[1] : string.Empty;
                    foreach (Models.Shortcut item in shortcuts)
                    {
                        if (item.Id == command.ShortcutId)
                        {
                            shortcut = item;
                            break;
                        }
                    }

                    if (shortcut == null)
                    {
                        command.Response = CommandResponse.IncorrectId;
                        break;
                    }

                    // A file shortcut is split into name and folder. For example,
                    // "C:\Tools\app.exe" gives FileName "app.exe" and WorkingDirectory "C:\Tools",
                    // and SingleInstance adds ProcessName "app". Any other shortcut, including a
                    // file shortcut with an empty path, puts its Path in WorkingDirectory and
                    // leaves FileName null, so HandleUrl opens that path directly.
                    if (shortcut.IsFile && !string.IsNullOrEmpty(shortcut.Path))
                    {
                        FileInfo fi = new FileInfo(shortcut.Path);
                        command.FileName = fi.Name;
                        command.WorkingDirectory = fi.Directory.FullName;

                        command.FileArguments = shortcut.Arguments;
                        command.RunAsAdmin = shortcut.RunAsAdmin;
                        if (shortcut.SingleInstance)
                            command.ProcessName = StripExtension(command.FileName);
                    }
                    else
                    {
                        command.WorkingDirectory = shortcut.Path;
                    }
                    break;

                default:
                    command.Response = CommandResponse.NotRecognized;
                    break;
            }

            return command;
        }

        /// <summary>
        /// Removes the text after the last dot, together with the dot. "my.app.exe" splits into
        /// three parts, and cutting 3 + 1 characters off its 10 leaves "my.app". "app." gives
        /// "app", and a name with no dot comes back unchanged.
        /// </summary>
        private static string StripExtension(string fileName)
        {
            var parts = fileName.Split('.');
            if (parts.Length > 1)
            {
                return fileName.Substring(0, fileName.Length - parts[parts.Length - 1].Length - 1);
            }
            return fileName;
        }

        #endregion Private Methods
    }
}
