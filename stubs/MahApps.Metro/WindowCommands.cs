// Stand-in for MahApps.Metro's WindowCommands, which the package registry here does not serve:
// the buttons of a window's title bar, laid out in a row.
namespace MahApps.Metro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(row);
        }
    }
}
