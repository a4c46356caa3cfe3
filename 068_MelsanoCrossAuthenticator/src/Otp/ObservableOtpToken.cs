/*
 * Wraps an OtpToken and raises OnChange with each new code and the time until the next one,
 * repeating until stopped. Start runs the first update at once, then a background loop waits out
 * the remaining time and updates again. Stop and Dispose cancel that loop through the shared
 * CancellationTokenSource, and the observing flag, read and set under the lock, keeps Start from
 * launching a second loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator.Models;

namespace Melsano.CrossAuthenticator.Otp
{
	public class ObservableOtpToken : IDisposable
	{
		public OtpToken Token { get; }

		public Action<string, TimeSpan> OnChange { get; set; }

		private CancellationTokenSource source;
		private bool observing;

		object locker = new object();

		private ObservableOtpToken(OtpToken token)
		{
			Token = token;
		}

		public static async Task<ObservableOtpToken> CreateAsync(AccountModel account)
		{
			// Accounts with no OTP type yield null instead of a token; other types still go
			// through OtpToken.CreateAsync, which throws for anything but TOTP.
			if (account.OtpType == OtpTypes.None)
				return null;

			return new ObservableOtpToken(await OtpToken.CreateAsync(account));
		}

		public void Start()
		{
			lock (locker)
			{
				if (!observing)
				{
					startObservingAsync();
					observing = true;
				}
			}
		}

		public void Stop()
		{
			lock (locker)
			{
				if (observing)
				{
					source.Cancel();
					observing = false;
				}
			}
		}

		async void startObservingAsync()
		{
			source = new CancellationTokenSource();

			TimeSpan remainingTime = await InvokeOnChange();

			Task.Factory.StartNew(async () =>
			{
				while (!source.IsCancellationRequested)
				{
					await Task.Delay(remainingTime);
					if (source != null && !source.IsCancellationRequested)
						remainingTime = await InvokeOnChange();
				}
			}, source.Token);
		}

		protected virtual async Task<TimeSpan> InvokeOnChange()
		{
			string code = await Token.GetNextCodeAsync();
			TimeSpan nextUpdate = await Token.GetRemainingTimeAsync();

			OnChange?.Invoke(code, nextUpdate);

			await Task.Delay(200); // to improve the acquisition of the current time and solve the get acurately the next update
			return nextUpdate;
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
