/*
 * A WPF window that finds sensors through the local address picked in cbIface, lists them in grid,
 * and runs one operation at a time on the selected row through EnviroReqests, writing the outcome
 * into that row's Info. Each search replaces the sensors list, which the export reads. FromIp is
 * read anew for every request, so changing the interface affects only later operations. Settings
 * are sent in a fixed order that stops at the first result other than OK. Cloud activation first
 * checks the device password, then the cloud account, and only then registers the sensor and sends
 * the new id to it.
 */
using System.IO;
using System.Net;
using System.Windows;
using Microsoft.Win32;
using static EnviroGuardRadar.EnviroReqests;

namespace EnviroGuardRadar
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the rows of the latest search only, so an export before any search finds nothing
        /// ticked and shows the hint.
        /// </summary>
        List<SensorItemVM> sensors = [];

        public MainWindow()
        {
            InitializeComponent();

            cbIface.ItemsSource = NetworkManager.GetCurrentIPs();
            cbIface.SelectedIndex = 0;
        }

        /// <summary>
        /// Gives null when no interface is selected.
        /// </summary>
        IPAddress? FromIp => (cbIface.SelectedItem as NetworkManager.NetworkIface)?.IPAddress;

        /// <summary>
        /// Each handler returns at once when this gives null, after the user has seen the warning.
        /// </summary>
        SensorItemVM? GetSelected()
        {
            if (grid.SelectedItem is SensorItemVM item)
                return item;

            MessageBox.Show("Please select a sensor first", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        /// <summary>
        /// Any other value, such as OpResult.NA for a sensor that gave no answer, shows as "No
        /// answer".
        /// </summary>
        static string ToInfo(OpResult res) => res switch
        {
            OpResult.OK => "OK",
            OpResult.BAD_PASS => "Wrong password",
            OpResult.FAILED => "Failed",
            _ => "No answer"
        };

        private async void OnSearch(object sender, RoutedEventArgs e)
        {
            // Disabled while the search awaits, so a second search cannot start over the first.
            btnSearch.IsEnabled = false;
            sensors = (await GetEnviroDevices(FromIp)).ToList();
            // Num is the 1-based position in the answer order, for example 3 for the third sensor.
            // It becomes the first CSV column.
            for (int i = 0; i < sensors.Count; i++)
                sensors[i].Num = i + 1;
            grid.ItemsSource = sensors;
            btnSearch.IsEnabled = true;
        }

        private async void OnSettings(object sender, RoutedEventArgs e)
        {
            if (GetSelected() is not SensorItemVM item)
                return;

            var dlg = new SettingsWindow { Owner = this };
            dlg.LoadData(item);
            if (dlg.ShowDialog() != true)
                return;

            // Each step below runs only if every earlier step gave OK and the dialog marks its
            // section as changed. For example, a wrong password on the name change gives BAD_PASS,
            // and the inputs, SNMP and network steps are then skipped. If nothing changed, res
            // stays OK and Info reads "OK".
            var r = dlg.Results;
            var res = OpResult.OK;
            if (dlg.NameHasChanged)
                res = await ChangeName(FromIp, item.SerialNum, r.Password, r.Name);
            if (res == OpResult.OK && dlg.DigitalInputsModesHasChanged)
                res = await SetDigitalInputModes(FromIp, item.SerialNum, r.Password, Tools.Convert(r.DigIn1), Tools.Convert(r.DigIn2), Tools.Convert(r.DigIn3), Tools.Convert(r.DigIn4));
            if (res == OpResult.OK && dlg.SnmpChanged)
                res = await SNMP_Change(FromIp, item.SerialNum, r.Password, r.SnmpEnabled);
            // last, since the sensor restarts on it
            if (res == OpResult.OK && dlg.NetworkSettingsChanged)
            {
                // Null address fields are sent as empty strings.
                res = await ChangeNetworkSettings(FromIp, item.SerialNum, r.Password, r.DhcpEnabled, r.IP ?? "", r.Netmask ?? "", r.Gateway ?? "", r.Dns ?? "");
                if (res == OpResult.OK)
                {
                    // The row's copy is updated only after OK, so the grid does not show addresses
                    // the sensor refused.
                    item.IP = r.IP;
                    item.Netmask = r.Netmask;
                    item.Gateway = r.Gateway;
                    item.Dns = r.Dns;
                }
            }
            item.Info = ToInfo(res);
        }

        private async void OnPassword(object sender, RoutedEventArgs e)
        {
            if (GetSelected() is not SensorItemVM item)
                return;

            var dlg = new PasswordDlg { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            // The sensor receives only hashes: CreatePassHash gives upper-case SHA-1 hex, and the
            // new password is hashed the same way.
            var current = Tools.CreatePassHash(dlg.CurrentPass);
            // The dialog leads to one of the two requests, never both.
            if (dlg.TurnOffRemoteConfig)
            {
                var res = await TurnOffRemoteConfig(FromIp, item.SerialNum, current);
                if (res == OpResult.OK)
                    item.RemConfOff = "Disabled";
                item.Info = ToInfo(res);
            }
            else
                item.Info = ToInfo(await ChangePasswordDevice(FromIp, item.SerialNum, current, Tools.CreatePassHash(dlg.NewPass)));
        }

        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            if (GetSelected() is not SensorItemVM item)
                return;

            var dlg = new ActivateDlg { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            // Checking the device password first means no cloud registration happens for a sensor
            // that would then reject the id.
            var res = await CheckPasswordDevice(FromIp, item.SerialNum, dlg.DevicePassword);
            if (res != OpResult.OK)
            {
                item.Info = ToInfo(res);
                return;
            }

            var (ok, msg) = await MonitorAppRequests.CheckCredentials(dlg.UserName, dlg.Password);
            if (!ok)
            {
                MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only a successful registration yields the id that ActiveCloud writes to the sensor.
            // The Exists answer gets its own message, and any other answer is shown as it comes.
            var (activated, message, id) = await MonitorAppRequests.Activate(dlg.UserName, dlg.Password, item.Name, item.MAC, item.SerialNum);
            if (activated)
                item.Info = ToInfo(await ActiveCloud(FromIp, item.SerialNum, dlg.DevicePassword, id));
            else if (message == MonitorAppRequests.Exists)
                MessageBox.Show("The sensor is registered already", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private async void OnReset(object sender, RoutedEventArgs e)
        {
            if (GetSelected() is not SensorItemVM item)
                return;

            // The reset password comes from the window's own box, not a dialog. A blank or
            // whitespace-only password is rejected before the confirmation is asked.
            if (string.IsNullOrWhiteSpace(resetPass.Password))
            {
                MessageBox.Show("Device password cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (MessageBox.Show("Are you sure?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            item.Info = ToInfo(await ResetDevice(FromIp, item.SerialNum, Tools.CreatePassHash(resetPass.Password)));
        }

        private void OnExport(object sender, RoutedEventArgs e)
        {
            // Only ticked rows from the latest search are exported.
            var toExport = sensors.Where(s => s.Export).ToList();
            if (toExport.Count == 0)
            {
                MessageBox.Show("Please tick the sensors to export", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dlg = new SaveFileDialog { Filter = "CSV file (*.csv)|*.csv", FileName = "sensors.csv" };
            if (dlg.ShowDialog() != true)
                return;

            // Values are joined with commas, with the header line put first. WriteAllLines
            // replaces any existing file of that name.
            File.WriteAllLines(dlg.FileName, toExport
                .Select(s => string.Join(",", s.Num, s.Model, s.Name, s.SerialNum, s.MAC, s.SW, s.DHCP, s.IP, s.Netmask, s.Gateway, s.Dns, s.Cloud, s.RemConfOff, s.Info))
                .Prepend("Num,Model,Name,Serial number,MAC,SW,DHCP,IP address,Netmask,Gateway,DNS,Cloud,Remote config,Info"));
        }
    }
}
