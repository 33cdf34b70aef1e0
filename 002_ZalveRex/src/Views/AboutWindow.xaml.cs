/*
 * Code-behind for the About dialog. It fills the website and support-email links from resources,
 * shows the running assembly's version, and opens any clicked link outside the application.
 */
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ZalveRex.Properties;

namespace ZalveRex.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            lnkWebsite.NavigateUri = new Uri(Properties.Resources.AppWebsiteUrl);
            lnkEmail.NavigateUri = new Uri(Properties.Resources.SupportEmailUrl);
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            tblkVersion.Text = string.Format(Properties.Resources.AppVersion, version.Major + "." + version.Minor + "." + version.Build);
        }

        private void Hyperlink_Navigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell, and Handled stops the hyperlink from
            // trying to navigate inside the window.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
