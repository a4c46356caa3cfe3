/*
 * Default equality for T decides whether a set counts as a change, and the calling member's name
 * becomes the reported property, so a setter needs no name argument.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melsano.Xam.Common
{
	/// <summary>
	/// Base for bindable objects: raises PropertyChanged when a property set through SetProperty changes.
	/// </summary>
	public abstract class BaseNotifyChange : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
		{
			// Returning false here lets Observable run its handler only on real changes.
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;
			backingStore = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
