/*
 * Modal dialog collecting a user name, password and device password. OnSave rejects each blank
 * field in turn, then asks for confirmation, and only then sets DialogResult true, so callers read
 * the three properties once ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace EnviroGuardRadar;

/// <summary>
/// Interaction logic for ActivateDlg.xaml
/// </summary>
public partial class ActivateDlg : Window
{
	public ActivateDlg()
	{
		InitializeComponent();
	}

	private void OnSave(object sender, RoutedEventArgs e)
	{
		if (string.IsNullOrWhiteSpace(UserName))
		{
			MessageBox.Show("Username cannot be empty", "Warning",
				MessageBoxButton.OK, MessageBoxImage.Warning);
			return;
		}

		if (string.IsNullOrWhiteSpace(Password))
		{
			MessageBox.Show("Password cannot be empty", "Warning",
				MessageBoxButton.OK, MessageBoxImage.Warning);
			return;
		}

		if (string.IsNullOrWhiteSpace(DevicePassword))
		{
			MessageBox.Show("Device password cannot be empty", "Warning",
				MessageBoxButton.OK, MessageBoxImage.Warning);
			return;
		}

		var result = MessageBox.Show("Are you sure?", "Confirmation",
		    MessageBoxButton.YesNo, MessageBoxImage.Question);

		if (result == MessageBoxResult.No)
		{
			return;
		}

		this.DialogResult = true;
	}

	private void OnCancel(object sender, RoutedEventArgs e)
	{
		this.DialogResult = false;
	}

	public string UserName => user.Text;

	public string Password => pass.Password;

	/// <summary>
	/// Recomputed from Tools.CreatePassHash on every read, so the blank check in OnSave tests that
	/// result rather than the raw text typed into the box.
	/// </summary>
	public string DevicePassword => Tools.CreatePassHash(devPass.Password);
}
