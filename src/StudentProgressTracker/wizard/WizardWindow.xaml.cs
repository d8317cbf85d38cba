/*
 * Modal first-run setup dialog whose pages live in tabCtrl and are stepped through by
 * WizardViewModel, which is also the data context. The view model closes the window with a dialog
 * result through NotifyClose. Tab headers are given zero height on load, so the tabs act as pages
 * without visible headers. PasswordBox.Password cannot be bound, so its change handler writes
 * straight into Options.
 */
using StudentProgressTracker.Settings;
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using UtilityLib;

namespace StudentProgressTracker.Wizard
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : Window
    {
        public WizardViewModel ViewModel { get; private set; }

        public WizardWindow()
        {
            InitializeComponent();

            this.ViewModel = new WizardViewModel(this.tabCtrl);
            this.ViewModel.NotifyClose += HandleNotifyClose;
            this.DataContext = this.ViewModel;
        }

        private void HandleNotifyClose(bool dialogResult)
        {
            this.DialogResult = dialogResult;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (TabItem item in this.tabCtrl.Items)
            {
                item.Height = 0;
            }
        }

        private void pwdHomeAccess_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Options.Instance.HomeAccessPassword = this.pwdHomeAccess.Password;
        }

        private void Hyperlink_ReqeuestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marks the event handled and opens the link in the system's default browser.
            e.Handled = true;
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
