using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.Base
{
	/// <summary>
	/// Utility class for checking permissions
	/// </summary>
	public static class PermissionsUtil
	{
		/// <summary>
		/// Request permission for camera usage and shows a dialog if denied
		/// </summary>
		public static async Task OnCameraAllowedAsync(Action action)
		{
			// The action runs only once permission is granted; on denial the user has already been
			// sent to settings.
			if (await CheckCameraAllowedAsync())
			{
				action?.Invoke();
			}
		}

		/// <summary>
		/// Request permission for camera usage and shows a dialog if denied
		/// </summary>
		public static async Task<bool> CheckCameraAllowedAsync()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

			if (status == PermissionStatus.Granted)
			{
				return true;
			}

			// The request and the alert must run on the UI thread.
			return await mainThreadInvoker(async () =>
			{
				status = await Permissions.RequestAsync<Permissions.Camera>();
				if (status == PermissionStatus.Granted)
				{
					return true;
				}

				// On denial, settings always open right after the alert, with no way to cancel.
				await Shell.Current.DisplayAlert(string.Empty, WebPkiAppConnector.Resources.CameraRequired, WebPkiAppConnector.Resources.OkGoToSettigns);
				AppInfo.ShowSettingsUI();

				return false;
			});
		}

		/// <summary>
		/// Checks whether location usage is already granted
		/// </summary>
		public static async Task<bool> IsLocationAllowedAsync()
			=> await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;

		/// <summary>
		/// Request permission for location usage and shows a dialog if denied
		/// </summary>
		public static async Task<bool> CheckLocationAllowedAsync(bool requireGotToSettings = false) 
		{
			var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

			if (status == PermissionStatus.Granted)
			{
				return true;
			}

			return await mainThreadInvoker(async () =>
			{ 
				//On native iOS code the permission alert is shown once. On Xamarin code if request permission again
				//the app crashes, so we check it first.
				if (status != PermissionStatus.Denied || Xamarin.Essentials.DeviceInfo.Platform != DevicePlatform.iOS)
				{
					status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
				}
				if (status == PermissionStatus.Granted)
				{
					return true;
				}

				//The user rejected permission for the app before. Then, user can not be asked again through app UI,
				//but require him to go to settings and change permission manually.
				if (requireGotToSettings)
				{
					await Shell.Current.DisplayAlert(string.Empty, WebPkiAppConnector.Resources.LocationRequired, WebPkiAppConnector.Resources.OkGoToSettigns);
					AppInfo.ShowSettingsUI();
				}
				else if (await Shell.Current.DisplayAlert(string.Empty, WebPkiAppConnector.Resources.LocationRequired, WebPkiAppConnector.Resources.OkGoToSettigns, WebPkiAppConnector.Resources.Cancel))
				{
					AppInfo.ShowSettingsUI();
				}

				return false;
			});
		}

		/// <summary>
		/// Request permission for microphone usage and shows a dialog if denied
		/// </summary>
		public static async Task<bool> CheckMicrophoneAllowedAsync()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

			if (status == PermissionStatus.Granted)
			{
				return true;
			}

			return await mainThreadInvoker(async () =>
			{
				status = await Permissions.RequestAsync<Permissions.Microphone>();
				if (status == PermissionStatus.Granted)
				{
					return true;
				}

				// This reuses the camera-required text for the microphone.
				await Shell.Current.DisplayAlert(string.Empty, WebPkiAppConnector.Resources.CameraRequired, WebPkiAppConnector.Resources.OkGoToSettigns);
				AppInfo.ShowSettingsUI();

				return false;
			});
		}

		/// <summary>
		/// Invoke an async method from Task on Main UI thread if necessary.
		/// Needed when permission to iOS behaves differently with select photo using the action: UIImagePickerController.InfoOptionKey.ReferenceUrl
		/// </summary>
		/// <returns></returns>
		private static async Task<T> mainThreadInvoker<T>(Func<Task<T>> func)
		{
			if (MainThread.IsMainThread)
			{
				return await func();
			}

			var resultSource = new TaskCompletionSource<T>();
			// If func throws here, SetResult never runs and the awaiting task never completes.
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				var result = await func();
				resultSource.SetResult(result);
			});

			return await resultSource.Task;
		}
	}
}
