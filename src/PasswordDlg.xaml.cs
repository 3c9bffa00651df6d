/*
 * Dialog that collects the current password and a new password typed twice, or a request to switch
 * off remote configuration. Both accept paths set DialogResult to true, which closes the window.
 * The caller then reads CurrentPass, NewPass and TurnOffRemoteConfig to tell which action was
 * chosen.
 */
using System.Windows;

namespace EnviroGuardRadar
{
    public partial class PasswordDlg : Window
    {
        public PasswordDlg()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own warning;
        /// whitespace-only input counts as empty. The user must still confirm before the dialog
        /// closes.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(CurrentPass))
            {
                MessageBox.Show("Current password cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(NewPass))
            {
                MessageBox.Show("New password cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(newPass2.Password))
            {
                MessageBox.Show("New password (repeat) cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (NewPass != newPass2.Password)
            {
                MessageBox.Show("New passwords must match", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (MessageBox.Show("Are you sure?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Both read the password boxes directly and return plain text.
        /// </summary>
        public string CurrentPass { get { return oldPass.Password; } }
        public string NewPass { get { return newPass1.Password; } }

        /// <summary>
        /// Stays false unless the remote-configuration path reaches its end.
        /// </summary>
        public bool TurnOffRemoteConfig { get; private set; }

        /// <summary>
        /// Asks for confirmation first, then needs only the current password; the new-password
        /// boxes are not checked on this path.
        /// </summary>
        private void OnRemConfOFF(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure? Turning OFF remote configuration will LOCK current settings. You will not be able to change settings of device using this app. To turn ON remote config again you need to press 3 times reset button on device.",
                                "Disable Remote Configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            if (string.IsNullOrWhiteSpace(CurrentPass))
            {
                MessageBox.Show("Current password cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            TurnOffRemoteConfig = true;
            DialogResult = true;
        }
    }
}
