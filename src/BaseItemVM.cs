/*
 * Base for bindable view models: derived setters call SetField, which stores a value and raises
 * PropertyChanged only when the default equality comparer says it differs, returning whether it
 * changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EnviroGuardRadar;

public class BaseItemVM : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
	{
		if (EqualityComparer<T>.Default.Equals(field, value))
		{
			return false;
		}

		field = value;
		OnPropertyChanged(propertyName);
		return true;
	}
}
