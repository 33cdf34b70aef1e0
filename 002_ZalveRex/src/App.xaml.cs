namespace ZalveRex {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// Stores the arguments before base.OnStartup, so Startup event handlers can already read
        /// Properties["Args"].
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            // Keep the command-line arguments only when some were passed in.
            if (e.Args != null && e.Args.Length > 0) Properties["Args"] = e.Args;

            base.OnStartup(e);
        }
    }
}
