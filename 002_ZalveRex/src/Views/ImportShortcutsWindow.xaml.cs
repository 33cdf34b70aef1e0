/*
 * Code-behind for the dialog that lets the user pick which of a list of shortcuts to import. The
 * view model wraps each shortcut with a selection flag. Pressing Import copies the selected ones
 * into ImportedShortcuts and closes the window.
 */
using MahApps.Metro.Controls;
using ZalveRex.Models;
using ZalveRex.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Views
{
    /// <summary>
    /// Interaction logic for ImportShortcutsWindow.xaml
    /// </summary>
    public partial class ImportShortcutsWindow : MetroWindow
    {
        private List<Shortcut> _importedShortcuts = new List<Shortcut>();

        public ImportShortcutsWindow(List<Shortcut> shortcuts)
        {
            InitializeComponent();
            this.DataContext = new ImportShortcutsWindowViewModel(shortcuts);
            this.Loaded += OnWindowLoaded;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnWindowLoaded;
            btnImport.Focus();
        }

        /// <summary>
        /// Stays empty unless Import was pressed, so closing the window any other way imports
        /// nothing.
        /// </summary>
        public List<Shortcut> ImportedShortcuts
        {
            get
            {
                return _importedShortcuts;
            }
        }

        private void Import(object sender, RoutedEventArgs e)
        {
            // Keeps the view model's order, so if the second and fourth of five shortcuts are
            // ticked, the list holds exactly those two, in that order.
            foreach (SelectableShortcut shortcut in ((ImportShortcutsWindowViewModel)this.DataContext).SelectableShortcuts)
            {
                if (shortcut.IsSelected)
                {
                    _importedShortcuts.Add(shortcut.Shortcut);
                }
            }

            this.Close();
        }
    }
}
