// Stand-in for MahApps.Metro's MetroWindow, which the package registry here does not serve:
// a plain WPF window that shows its right window commands above its content.
namespace MahApps.Metro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class MetroWindow : Window
    {
        public WindowCommands RightWindowCommands { get; set; }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (RightWindowCommands == null)
                return;

            var content = (UIElement)Content;
            Content = null;
            var panel = new DockPanel();
            DockPanel.SetDock(RightWindowCommands, Dock.Top);
            RightWindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(RightWindowCommands);
            panel.Children.Add(content);
            Content = panel;
        }
    }
}
