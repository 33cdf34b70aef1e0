/*
 * Runs the whole update while the window is being built, then closes it. If the app was started
 * with an argument, it asks every running process with that file name (without its extension) to
 * close and waits for each to exit. It then moves the staged files into place and starts the named
 * file from the updater's own folder.
 */
namespace Updater
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            if (Application.Current.Properties["Args"] != null)
            {
                string[] args = (string[])Application.Current.Properties["Args"];
                if (args.Length > 0)
                {
                    try
                    {
                        var name = args[0];
                        // For "App.exe" the split gives "App" and "exe", so 3 + 1 characters are
                        // cut and "App" is searched; a name with no dot is used unchanged.
                        var split = args[0].Split('.');
                        if (split.Length > 1)
                            name = args[0].Substring(0, args[0].Length - split[split.Length - 1].Length - 1);
                        Process[] prs = Process.GetProcessesByName(name);
                        foreach (Process pr in prs)
                        {
                            pr.CloseMainWindow();
                            pr.WaitForExit();
                        }
                    }
                    catch
                    {

                    }
                    UpdateHandler.UpdateApplication();
                    var process = new Process
                    {
                        StartInfo = { FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), args[0]) }
                    };
                    process.Start();
                }
            }
            Close();
        }
    }
}
