using System;

namespace Melsano.Xam.Common
{
	/// <summary>
	/// One bindable value (bind to Value); calls the optional handler with the new value when it changes.
	/// </summary>
	public class Observable<T> : BaseNotifyChange
	{
		readonly Action<T> changed;
		T value;

		public Observable(T value, Action<T> changed = null)
		{
			this.value = value;
			this.changed = changed;
		}

		public T Value
		{
			get { return value; }
			set
			{
				if (SetProperty(ref this.value, value))
					changed?.Invoke(value);
			}
		}
	}
}
