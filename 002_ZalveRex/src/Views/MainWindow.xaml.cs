/*
 * Main window logic. It acts on the startup argument, binds the shortcut view model, runs
 * protocol, cleanup and update checks once after the first render, and saves pending shortcut
 * edits and the window placement on close. Adding a shortcut focuses its row and opens the first
 * cell for editing. The argument "update" is how the elevated relaunch from UpdateInfoWindow hands
 * control to the updater process.
 */
using MahApps.Metro.Controls;
using ZalveRex.Config;
using ZalveRex.Controls;
using ZalveRex.Models;
using ZalveRex.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ZalveRex.ViewModels;
using System.Collections.Specialized;

namespace ZalveRex.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private MainWindowViewModel _viewModel = new MainWindowViewModel();
        private bool _initialChecksDone = false;
        public bool ProgramaticClose = false;
        /// <summary>
        /// Set in the constructor to the latest window created, so code elsewhere can reach the
        /// main window statically.
        /// </summary>
        public static MainWindow Current;

        public MainWindow()
        {
            InitializeComponent();

            Current = this;

            // Handle the arguments the application was started with
            if (Application.Current.Properties["Args"] != null)
            {
                string[] args = (string[])Application.Current.Properties["Args"];
                // Only the first argument is examined: "registerprotocol" registers the URL
                // protocol, "update" starts the updater, and any other value is treated as a URL
                // to act on the custom shortcuts.
                if (args[0] == "registerprotocol")
                {
                    UrlProtocolHandler.RegisterProtocol();
                }
                else if (args[0] == "update")
                {
                    Updater.UpdateHandler.UpdateUpdater();
                    Assembly exeAssembly = Assembly.GetExecutingAssembly();
                    Process p = new Process();
                    // Launches the updater executable from the same folder as this program,
                    // passing this program's file name, then closes this window. ProgramaticClose
                    // is set first so the window placement is not saved.
                    p.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(exeAssembly.Location), "Updater.exe");
                    p.StartInfo.Arguments = Path.GetFileName(exeAssembly.Location);
                    p.Start();
                    ProgramaticClose = true;
                    Close();
                }
                else
                {
                    UrlProtocolHandler.HandleUrl(args[0], _viewModel.CustomShortcuts);
                }
            }

            DataContext = _viewModel;

            _viewModel.CustomShortcuts.CollectionChanged += Shortcuts_CollectionChanged;
        }

        ~MainWindow()
        {
            _viewModel.CustomShortcuts.CollectionChanged -= Shortcuts_CollectionChanged;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Content can be rendered more than once, and the flag keeps the protocol, cleanup and
            // update checks to the first time.
            if (_initialChecksDone) return;

            _initialChecksDone = true;

            UrlProtocolHandler.CheckProtocolRegistration(this);

            Updater.UpdateHandler.CleanUpdateFiles();

            this.CheckUpdate();
        }

        private async void CheckUpdate()
        {
            // Compares the running assembly's version with the published one, and only a true
            // result reveals the update control.
            if (await Updater.UpdateHandler.CheckUpdate("http://updates.example/update/latest", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version))
            {
                wcUpdate.Visibility = Visibility.Visible;
            }
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Restore window position
            WindowPlacement.SetPlacement(this, Settings.Default.MainWindowPlacement);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Save pending changes
            if (_viewModel.IsXmlSavePending)
            {
                if (MetroMessageBox.Show(this, Properties.Resources.PendingChanges, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Shortcuts are saved only if the user answers Yes. Closing goes ahead either
                    // way, because the event is never cancelled.
                    _viewModel.CustomShortcuts.SaveShortcutsXML();
                }
            }

            // Save window position
            if (ProgramaticClose == false)
            {
                Settings.Default.MainWindowPlacement = WindowPlacement.GetPlacement(this);
                Settings.Default.Save();
            }
        }

        private void Shortcuts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                dgShortcuts.Focus();
                // Selects the last row, which with five shortcuts is index 4, so the newly
                // appended shortcut is highlighted.
                dgShortcuts.SelectedIndex = _viewModel.CustomShortcuts.Count - 1;
            }
        }

        private void dgShortcuts_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // Each loaded row moves the current cell to the first column of the last item and
                // starts editing it. Any exception is discarded so that row loading goes on.
                dgShortcuts.CurrentCell = new DataGridCellInfo(dgShortcuts.Items[dgShortcuts.Items.Count - 1], dgShortcuts.Columns[0]);
                dgShortcuts.BeginEdit();
            }
            catch (Exception) { }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Both grids follow the window width less 8, so a 1000-wide window gives 992-wide
                // grids.
                dgShortcuts.Width = e.NewSize.Width - 8;
                dgSystemShortcuts.Width = e.NewSize.Width - 8;
            }
        }

        private void wcUpdate_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new UpdateInfoWindow();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void wcAbout_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AboutWindow();
            dialog.Owner = this;
            dialog.ShowDialog();
        }
    }
}
