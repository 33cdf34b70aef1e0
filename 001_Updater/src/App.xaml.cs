namespace Updater {
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Overridden method that is invoked when the application starts
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnStartup(StartupEventArgs e) {
            if (e.Args != null && e.Args.Length > 0) {
                // Stored only when arguments exist, so a null value means none were passed.
                this.Properties["Args"] = e.Args;
            }

            base.OnStartup(e);
        }
    }
}
