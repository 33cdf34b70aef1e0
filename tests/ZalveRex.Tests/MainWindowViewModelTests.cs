/*
 * Tests MainWindowViewModel and ImportShortcutsWindowViewModel: the list of system shortcuts, the
 * save cycle of custom shortcuts through the shared shortcuts file, and the import dialog's
 * selection commands. The save test deletes that file before and after it runs, so it starts with
 * no saved shortcuts and leaves none behind.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZalveRex.Models;

namespace ZalveRex.Tests
{
    public class MainWindowViewModelTests
    {
        [Fact]
        public void ShowsTheSystemShortcutsSortedByName()
        {
            var names = new MainWindowViewModel().SystemShortcuts.Select(s => s.Name).ToList();

            // Count and order are checked together: the list must equal its own sorted copy, and
            // any change to the set of system shortcuts must also change the expected count.
            Assert.Equal(37, names.Count);
            Assert.Equal(names.OrderBy(n => n), names);
            Assert.Contains("Calculator", names);
        }

        [Fact]
        public void AddSaveEditAndRemoveShortcuts()
        {
            File.Delete(ShortcutTests.ShortcutsFile);
            try
            {
                var viewModel = new MainWindowViewModel();
                // Nothing has changed since loading, so saving is not offered. Adding a shortcut
                // then marks the list as pending.
                Assert.False(viewModel.SaveShortcutsCommand.CanExecute(null));

                viewModel.NewShortcutCommand.Execute(null);
                Assert.True(viewModel.IsXmlSavePending);
                viewModel.CustomShortcuts[0].Name = "Editor";
                viewModel.SaveShortcutsCommand.Execute(null);
                Assert.False(viewModel.SaveShortcutsCommand.CanExecute(null));

                // A second view model loads from the file the save wrote, which shows the name
                // reached disk and that a fresh load starts with nothing pending.
                var reopened = new MainWindowViewModel();
                var editor = Assert.Single(reopened.CustomShortcuts);
                Assert.Equal("Editor", editor.Name);
                Assert.False(reopened.IsXmlSavePending);

                // Editing a field of a loaded shortcut enables saving again, so changes to items
                // are tracked as well as additions.
                editor.Arguments = "-n";
                Assert.True(reopened.SaveShortcutsCommand.CanExecute(null));

                editor.RemoveShortcutCommand.Execute(null);
                Assert.Empty(reopened.CustomShortcuts);
            }
            finally
            {
                File.Delete(ShortcutTests.ShortcutsFile);
            }
        }

        [Fact]
        public void ImportSelectionStartsFullAndCanBeClearedAndRefilled()
        {
            var viewModel = new ImportShortcutsWindowViewModel(new List<Shortcut>
            {
                new Shortcut { Name = "Editor", Path = "/opt/editor" },
                new Shortcut { Name = "Player" }
            });
            // The label is the name followed by the path in parentheses.
            Assert.Equal("Editor (/opt/editor)", viewModel.SelectableShortcuts[0].Label);
            Assert.All(viewModel.SelectableShortcuts, s => Assert.True(s.IsSelected));

            viewModel.UnselectAllCommand.Execute(null);
            Assert.All(viewModel.SelectableShortcuts, s => Assert.False(s.IsSelected));

            viewModel.SelectAllCommand.Execute(null);
            Assert.All(viewModel.SelectableShortcuts, s => Assert.True(s.IsSelected));
        }
    }
}
