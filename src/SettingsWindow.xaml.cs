/*
 * Dialog for editing one sensor's settings. LoadData keeps two clones of the sensor: currentData
 * as the baseline and editData bound to the form, and it must run before the dialog is shown. The
 * *Changed properties compare the two clones so a caller can tell which groups of settings differ.
 * OnSave validates the edits, asks for the device password and stores its hash in the edited copy,
 * which Results exposes.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EnviroGuardRadar
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Until LoadData runs, both fields are equal default instances, so every change flag reads
        /// false.
        /// </summary>
        SensorItemVM currentData = new();
        SensorItemVM editData = new();

        public SettingsWindow()
        {
            InitializeComponent();
        }

        public void LoadData(SensorItemVM item)
        {
            if (item.Clone() is SensorItemVM cur)
                currentData = cur;
            if (item.Clone() is SensorItemVM edit)
                editData = edit;

            // Binding targets only the edit copy, so currentData keeps the values as loaded.
            DataContext = editData;

            // The address boxes are editable only when the sensor was loaded with DHCP off.
            txtIP.IsEnabled = txtNetmask.IsEnabled = txtGateway.IsEnabled = txtDns.IsEnabled = !currentData.DhcpEnabled;
        }

        public bool NetworkSettingsChanged
        {
            get
            {
                if (currentData == null || editData == null)
                    return false;

                // Example: a new gateway, or a flip of DhcpEnabled, makes this true; a name change
                // alone does not.
                return currentData.IP != editData.IP ||
                       currentData.Netmask != editData.Netmask ||
                       currentData.Gateway != editData.Gateway ||
                       currentData.Dns != editData.Dns ||
                       currentData.DhcpEnabled != editData.DhcpEnabled;
            }
        }

        public bool NameHasChanged
        {
            get
            {
                if (currentData == null || editData == null)
                    return false;

                return currentData.Name != editData.Name;
            }
        }

        public bool SnmpChanged
        {
            get
            {
                if (currentData == null || editData == null)
                    return false;

                return currentData.SnmpEnabled != editData.SnmpEnabled;
            }
        }

        public bool DigitalInputsModesHasChanged
        {
            get
            {
                if (currentData == null || editData == null)
                    return false;

                return currentData.DigIn1 != editData.DigIn1 ||
                       currentData.DigIn2 != editData.DigIn2 ||
                       currentData.DigIn3 != editData.DigIn3 ||
                       currentData.DigIn4 != editData.DigIn4;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection with nothing removed, such as the first one set by binding, is ignored
            // so that loaded addresses are not overwritten.
            if (e.RemovedItems.Count == 0)
                return;

            var cbx = sender as ComboBox;
            if (cbx != null)
            {
                // Index 0 enables the address boxes and restores the loaded values; any other
                // index disables the boxes and clears the values.
                bool dhcpChecked = cbx.SelectedIndex == 0;
                txtIP.IsEnabled = txtNetmask.IsEnabled = txtGateway.IsEnabled = txtDns.IsEnabled = dhcpChecked;
                if (dhcpChecked == false)
                    editData.IP = editData.Netmask = editData.Gateway = editData.Dns = "";
                else
                {
                    editData.IP = currentData.IP;
                    editData.Netmask = currentData.Netmask;
                    editData.Gateway = currentData.Gateway;
                    editData.Dns = currentData.Dns;
                }
            }
        }


        private void OnSave(object sender, RoutedEventArgs e)
        {
            if(editData != null)
            {
                // Allows letters, digits, comma, underscore, slash, hyphen and dot, with at least
                // one character, so an empty name is rejected.
                if(!Regex.IsMatch(editData.Name, @"^[A-Za-z0-9,_/\-\.]+$"))
                {
                    MessageBox.Show("The selected name contains invalid characters." + Environment.NewLine + "(Allowed characters: A-Z a-z 0-9 _ - . ,)", "Sensor name", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Address fields are checked only for a static setup whose network values differ
                // from the loaded ones; each must be a dotted quad accepted by Tools.IsValidIP.
                if (!editData.DhcpEnabled && NetworkSettingsChanged)
                {
                    if (!Tools.IsValidIP(editData.IP))
                    {
                        MessageBox.Show("IP address is not valid", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (!Tools.IsValidIP(editData.Netmask))
                    {
                        MessageBox.Show("Netmask is not valid", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (!Tools.IsValidIP(editData.Gateway))
                    {
                        MessageBox.Show("Gateway is not valid", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (!Tools.IsValidIP(editData.Dns))
                    {
                        MessageBox.Show("DNS is not valid", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(pass.Password))
            {
                MessageBox.Show("Please enter password to change configuration on device.", "No password...", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string question = "Are you sure you want to change the sensor settings?";
            // Network, digital input and SNMP changes add a restart notice to the question; edits
            // limited to the name do not.
            if (NetworkSettingsChanged || DigitalInputsModesHasChanged || SnmpChanged)
                question += $"{Environment.NewLine}{Environment.NewLine}" +
                            $"Sensor will be restarted to apply changes.{Environment.NewLine}" +
                            $"It will take about 60 seconds to boot up.";

            if (MessageBox.Show(question, "Changing sensor settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            if (editData != null)
                editData.Password = Tools.CreatePassHash(pass.Password);

            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns the edit copy itself rather than a clone, even when the dialog was cancelled.
        /// </summary>
        public SensorItemVM Results { get { return editData; } }
    }
}
