namespace Melsano.WebPKI.API {
	using System;
	using System.Text;
	using System.Windows;
	using System.Windows.Threading;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for WaitDialog.xaml
	/// </summary>
	public partial class WaitDialog : Window {
		private Action<WaitDialog> action;
		private DispatcherTimer timer;
		private Exception dispatcherException;
		private bool isDone;

		private WaitDialog(string message, Action<WaitDialog> action) {
			InitializeComponent();
			// Exceptions thrown by the action on this dispatcher are recorded so that Show can
			// rethrow them after the dialog closes.
			this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
			this.Closed += (s, e) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
			this.MessageLabel.Content = message;
			this.Title = Melsano.WebPKI.API.Language.GetString<Messages>(Melsano.WebPKI.API.Messages.Alert);
			this.action = action;
			this.isDone = false;
		}

		void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
			this.dispatcherException = e.Exception;
		}

		/// <summary>
		/// Shows a wait window message and executes an action (without a returning value).
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="action">Action to execute</param>
		public static void Show(string message, Action<WaitDialog> action) {
			WaitDialog ww = new WaitDialog(message, action);
			ww.ShowDialog();
			// ShowDialog returns only after Close, so the rethrow happens on the caller's side.
			if (ww.dispatcherException != null) {
				throw ww.dispatcherException;
			}
		}

		/// <summary>
		/// Shows a wait window message and executes an action (without a returning value).
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="action">Action to execute</param>
		public static void Show(string message, Action action) {
			Show(message, (WaitDialog x) => action());
		}

		/// <summary>
		/// Shows a wait window message and executes an action with a return value.
		/// </summary>
		/// <typeparam name="T">Type of return value</typeparam>
		/// <param name="message">Message to display</param>
		/// <param name="func">Function to execute</param>
		/// <returns></returns>
		public static T Show<T>(string message, Func<WaitDialog, T> func) {
			T result = default(T);
			// The result is captured by the closure and stays default(T) if the action never
			// completes.
			Show(message, new Action<WaitDialog>((WaitDialog x) => result = func(x)));
			return result;
		}

		/// <summary>
		/// Shows a wait window message and executes an action with a return value.
		/// </summary>
		/// <typeparam name="T">Type of return value</typeparam>
		/// <param name="func">Function to execute</param>
		/// <param name="message">Message to display</param>
		/// <returns></returns>
		public static T Show<T>(string message, Func<T> func) {
			T result = default(T);
			Show(message, new Action<WaitDialog>((WaitDialog x) => result = func()));
			return result;
		}

		void Window_Loaded(object sender, RoutedEventArgs e) {
			Util.ActivateWindow(this);
			// The one-second delay lets the window render before the action runs on the UI thread,
			// which it blocks.
			this.timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, this.invokeAction, this.Dispatcher);
			this.timer.Start();
		}

		void invokeAction(object sender, EventArgs e) {
			// Stopping first ensures the action runs only once.
			this.timer.Stop();
			this.action(this);
			// isDone must be set before Close, otherwise Window_Closing cancels the close.
			this.isDone = true;
			this.Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Doesn't allow the window to close until the action is done
			if (!this.isDone) {
				// This blocks the user from closing the dialog while the action is still running.
				e.Cancel = true;
			}
		}
	}
}
