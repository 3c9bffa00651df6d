using System.Windows;

namespace EnviroGuardRadar;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
