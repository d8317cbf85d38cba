using StudentProgressTracker.Settings;
using System.Windows;

namespace StudentProgressTracker
{
    /// <summary>
    /// Edits a copy of the saved options: OK makes it the options in use and saves it, Cancel drops it.
    /// </summary>
    public partial class OptionsWindow : Window
    {
        private readonly Options _options = Options.Load();

        public OptionsWindow()
        {
            InitializeComponent();
            this.DataContext = _options;
            // A PasswordBox's Password cannot be data-bound, so passwords are copied in here and
            // back out on OK.
            this.pwdHomeAccess.Password = _options.HomeAccessPassword;
            this.pwdEmail.Password = _options.EmailSetup.Password;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _options.HomeAccessPassword = this.pwdHomeAccess.Password;
            _options.EmailSetup.Password = this.pwdEmail.Password;
            // Replaces the shared instance so the rest of the app uses the edits.
            Options.Instance = _options;
            Options.Instance.Save();
            this.DialogResult = true;
        }
    }
}
