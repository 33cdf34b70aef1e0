/*
 * Code-behind for the dialog that asks what to do when an imported shortcut's ID matches an
 * existing one. Each of the three buttons stores a choice and closes the window, and the caller
 * reads Result afterwards. If the window is closed any other way, Result keeps its default enum
 * value.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using ZalveRex.Models;
using ZalveRex.ViewModels;

namespace ZalveRex.Views
{
    /// <summary>
    /// Interaction logic for DuplicatedIdWindow.xaml
    /// </summary>
    public partial class DuplicatedIdWindow : MetroWindow
    {
        private DuplicatedIdDialogResult _result;

        public DuplicatedIdWindow(Shortcut currentShortcut, Shortcut importedShorcut)
        {
            InitializeComponent();
            this.DataContext = new DuplicatedIdWindowViewModel(currentShortcut, importedShorcut);
            this.Loaded += OnWindowLoaded;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run only on the first load.
            this.Loaded -= OnWindowLoaded;
            tbImportedId.Focus();
            // Focus starts in the imported ID box, and both carets are placed after the existing
            // text so typing appends to the ID.
            tbImportedId.CaretIndex = tbImportedId.Text.Length;
            tbCurrentId.CaretIndex = tbCurrentId.Text.Length;
        }

        public DuplicatedIdDialogResult Result
        {
            get
            {
                return _result;
            }
        }

        private void IgnoreAll(object sender, RoutedEventArgs e)
        {
            _result = DuplicatedIdDialogResult.IgnoreAll;
            this.Close();
        }

        private void Ignore(object sender, RoutedEventArgs e)
        {
            _result = DuplicatedIdDialogResult.Ignore;
            this.Close();
        }

        private void Import(object sender, RoutedEventArgs e)
        {
            _result = DuplicatedIdDialogResult.Import;
            this.Close();
        }
    }
}
