/*
 * About dialog that shows the product version, closes on the OK button and hands any clicked
 * hyperlink to the operating system shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace StudentProgressTracker
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            lblVersion.Text = string.Format("v {0}", UtilityLib.Misc.ProductVersion);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passing the URI as a string lets the shell pick the registered handler for it,
            // typically the default browser.
            Process.Start(e.Uri.ToString());
        }
    }
}
