/*
 * Tests Shortcut and Shortcuts: how a name gives an id and an id gives a link, how an empty id
 * turns off the link commands, how IsFile treats paths, and the save, load and export of the
 * shortcuts file. Tests that use the shared file in common application data delete it before and
 * after they run.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZalveRex.Models;

namespace ZalveRex.Tests
{
    public class ShortcutTests
    {
        /// <summary>
        /// This is the same file the view model tests clear.
        /// </summary>
        internal static readonly string ShortcutsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalveRex", "ZalveRex", "shortcuts.xml");

        [Fact]
        public void NameSetsTheIdAndTheIdSetsTheLink()
        {
            // "_My App-2.0" loses its underscore, space and hyphen, is lower-cased and keeps its
            // dot, giving "myapp2.0". The link is the runid prefix followed by that id.
            var program = new Shortcut { Name = "_My App-2.0" };
            Assert.Equal("myapp2.0", program.Id);
            Assert.Equal("sdlauncher://runid/myapp2.0", program.Url);

            // An id set directly is cleaned the same way ("Editor!" becomes "editor") and leaves
            // Name unchanged.
            program.Id = "Editor!";
            Assert.Equal("_My App-2.0", program.Name);
            Assert.Equal("sdlauncher://runid/editor", program.Url);

            // A SimpleShortcut links by its lower-cased name, with no runid segment.
            var system = new SimpleShortcut { Name = "Calculator" };
            Assert.Equal("sdlauncher://calculator", system.Url);
        }

        [Fact]
        public void AnIdEmptyOnceCleanedGivesNoLinkToCopyOrSend()
        {
            var program = new Shortcut { Name = "Editor" };
            Assert.True(program.CopyUrlCommand.CanExecute(null));

            // Cleaning removes every character of this name, so the id and the link both become
            // empty.
            program.Name = "._ -!";

            Assert.Equal(string.Empty, program.Id);
            Assert.Equal(string.Empty, program.Url);
            Assert.False(program.CopyUrlCommand.CanExecute(null));
            Assert.False(program.SendToPinMoreCommand.CanExecute(null));
        }

        [Fact]
        public void IsFileTellsAFileFromAFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "program.exe");
            File.WriteAllText(file, string.Empty);
            try
            {
                // A shortcut with no path, or with a path that does not exist, still counts as a
                // file. Only an existing folder does not.
                Assert.True(new Shortcut().IsFile);
                Assert.True(new Shortcut { Path = file }.IsFile);
                Assert.False(new Shortcut { Path = folder }.IsFile);
                Assert.True(new Shortcut { Path = Path.Combine(folder, "missing.exe") }.IsFile);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SavedShortcutsComeBackSortedInANewList()
        {
            File.Delete(ShortcutsFile);
            try
            {
                var shortcuts = new Shortcuts();
                Assert.Empty(shortcuts);
                shortcuts.Add(new Shortcut { Name = "Zed", Path = "/opt/zed/zed.exe", Arguments = "-n", RunAsAdmin = true, SingleInstance = true });
                var alpha = new Shortcut { Name = "Alpha" };
                // An id set after the name replaces the derived one, and the saved file keeps it.
                alpha.Id = "first";
                shortcuts.Add(alpha);
                shortcuts.SaveShortcutsXML();

                var loaded = new Shortcuts();

                // Alpha was added second but loads first, because loading sorts by name.
                Assert.Equal(new[] { "Alpha", "Zed" }, loaded.Select(s => s.Name));
                Assert.Equal("sdlauncher://runid/first", loaded[0].Url);
                Assert.False(loaded[0].RunAsAdmin);
                var zed = loaded[1];
                Assert.Equal("zed", zed.Id);
                Assert.Equal("/opt/zed/zed.exe", zed.Path);
                Assert.Equal("-n", zed.Arguments);
                Assert.True(zed.RunAsAdmin);
                Assert.True(zed.SingleInstance);
                // Each loaded shortcut refers back to the list that loaded it.
                Assert.All(loaded, s => Assert.Same(loaded, s.CurrentShortcuts));

                // The file is saved again without indentation, to check that loading does not
                // depend on whitespace between elements.
                XDocument.Load(ShortcutsFile).Save(ShortcutsFile, SaveOptions.DisableFormatting);
                var compact = new Shortcuts();
                Assert.Equal(new[] { "first", "zed" }, compact.Select(s => s.Id));
                Assert.True(compact[1].SingleInstance);
            }
            finally
            {
                File.Delete(ShortcutsFile);
            }
        }

        [Fact]
        public void ExportWritesEachShortcutToTheChosenFile()
        {
            File.Delete(ShortcutsFile);
            var export = Path.GetTempFileName();
            try
            {
                var shortcuts = new Shortcuts();
                shortcuts.Add(new Shortcut { Name = "Editor", Path = "/opt/editor", Arguments = "-a", SingleInstance = true });

                shortcuts.SaveShortcutsXML(export);

                Assert.False(File.Exists(ShortcutsFile));
                var saved = XDocument.Load(export).Root.Element("Shortcut");
                // The values in element order are name, id, path, arguments, then RunAsAdmin and
                // SingleInstance as lower-case booleans. The default shortcuts file stays absent
                // because export writes only to the given path.
                Assert.Equal(new[] { "Editor", "editor", "/opt/editor", "-a", "false", "true" }, saved.Elements().Select(e => e.Value));
            }
            finally
            {
                File.Delete(export);
            }
        }
    }
}
