/*
 * Keeps the paired-computers list in step with ComputersService. Loading clears and refills the
 * bound collection. IsEmpty and IsDisconnectAllVisible are set from the final count, even when the
 * load fails. Connecting pairs from a scanned code, shows a dialog on failure, and always reloads
 * afterwards. Start and Stop must bracket the page's visibility: they add and remove the
 * command-processing handler that shades rows, and play or stop the animation. The remove methods
 * do not refresh the list themselves.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Lottie.Forms;
using Melsano.WebPkiApp.Base.Models;
using Melsano.WebPkiApp.Base.Services;
using Melsano.WebPkiApp.Resx;
using Melsano.Xam.Common;
using Melsano.Xam.XLogger;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.ViewModels
{
	/// <summary>
	/// The computers paired with this phone (085's ComputersService), as the computers page lists them.
	/// While the page is visible (Start to Stop) the rows of computers whose requests are being
	/// processed are highlighted and the animation plays.
	/// </summary>
	public class ComputersViewModel : BaseViewModel
	{
		public ObservableCollection<ComputerItem> ComputerItems { get; } = new ObservableCollection<ComputerItem>();

		public Observable<bool> IsEmpty { get; } = new Observable<bool>(false);
		public Observable<bool> IsBusy { get; } = new Observable<bool>(false);
		public Observable<bool> IsDisconnectAllVisible { get; } = new Observable<bool>(false);

		public ICommand LoadComputersCommand { get; }

		public AnimationView AnimationView { get; set; }

		public ComputersViewModel()
		{
			// The wrapped lambda is not awaited by Command; LoadComputersAsync catches its own
			// errors, so nothing escapes.
			LoadComputersCommand = new Command(async () => await LoadComputersAsync());
		}

		public async Task LoadComputersAsync()
		{
			IsBusy.Value = true;
			try
			{
				ComputerItems.Clear();
				foreach (var item in await ComputersService.ListComputersAsync())
					ComputerItems.Add(item);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error loading computers");
			}
			finally
			{
				IsEmpty.Value = ComputerItems.Count == 0;
				// Disconnect-all is offered only with two or more computers; with one, removing it
				// singly is enough.
				IsDisconnectAllVisible.Value = ComputerItems.Count > 1;
				IsBusy.Value = false;
			}
		}

		/// <summary>
		/// Pairs with the computer whose code was scanned; a failure is logged and shown, not thrown.
		/// </summary>
		public async Task ConnectComputer(string scannedCode)
		{
			IsBusy.Value = true;
			try
			{
				await ComputersService.ConnectAsync(scannedCode);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error connecting computer");
				// The alert is skipped when no main page exists yet; the error is still logged.
				if (Application.Current?.MainPage != null)
					await Application.Current.MainPage.DisplayAlert(DialogResources.Error, ex is QRCodeException ? DialogResources.UnknownQRCode : ex.Message, DialogResources.Ok);
			}
			finally
			{
				IsBusy.Value = false;
			}
			// Runs after success and failure alike, so the list always reflects the service after
			// a scan.
			await LoadComputersAsync();
		}

		/// <summary>
		/// The list is not reloaded here; callers must run LoadComputersAsync to see the change.
		/// </summary>
		public Task RemoveConnectedComputer(int id) => ComputersService.RemoveComputerAsync(id);

		public Task RemoveAllConnectedComputers() => ComputersService.RemoveAllComputersAsync();

		public void Start()
		{
			// Removing before adding keeps a repeated Start from attaching the handler twice.
			NotificationService.Instance.OnCommandProcess -= onCommandProcess;
			NotificationService.Instance.OnCommandProcess += onCommandProcess;
			// AnimationView may be unset; playback is then skipped.
			AnimationView?.PlayAnimation();
			LoadComputersCommand.Execute(null);
		}

		public void Stop()
		{
			NotificationService.Instance.OnCommandProcess -= onCommandProcess;
			AnimationView?.StopAnimation();
		}

		void onCommandProcess(object source, CommandProcessEventArgs e)
		{
			foreach (var item in ComputerItems)
			{
				// Rows are matched by comparing the Guid's string form to the session id.
				// Processing shades a row light gray, and any other state clears it to
				// transparent.
				if (item.Guid.ToString() == e.SessionId)
					item.BackgroundColor.Value = e.CommandState == CommandStates.Processing ? System.Drawing.Color.LightGray : System.Drawing.Color.Transparent;
			}
		}
	}
}
