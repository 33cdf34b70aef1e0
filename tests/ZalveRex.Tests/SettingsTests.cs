/*
 * Checks that settings saved through one Settings instance are read back by a fresh instance
 * through the settings file.
 */
using Xunit;
using ZalveRex.Properties;

// The tests share the shortcuts, settings and update folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalveRex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackInANewInstance()
        {
            var settings = new Settings();
            settings.MainWindowPlacement = "10,20,800,600;Maximized";
            settings.ApplicationPath = "/opt/zalverex/ZalveRex.exe";
            settings.Save();

            // A new instance has nothing loaded yet, so these values must come from what Save
            // wrote.
            var reloaded = new Settings();
            Assert.Equal("10,20,800,600;Maximized", reloaded.MainWindowPlacement);
            Assert.Equal("/opt/zalverex/ZalveRex.exe", reloaded.ApplicationPath);
        }
    }
}
