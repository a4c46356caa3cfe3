/*
 * Gives the current UTC time shifted by a correction equal to server time minus local time, e.g.
 * server 12:00:05 against local 12:00:00 gives +5 s. The correction is fetched once, on first use,
 * and then cached; the semaphore lets only one caller fetch it while the others wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.CrossAuthenticator.Otp
{
	static class OtpClock
	{
		static TimeSpan? cachedTimeCorrection;

		static SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

		public static async Task<DateTimeOffset> GetNowAsync()
		{
			DateTimeOffset rawTime = DateTimeOffset.UtcNow;
			TimeSpan timeCorrection = await GetTimeCorrectionAsync();

			return rawTime + timeCorrection;
		}

		public static async Task<TimeSpan> GetTimeCorrectionAsync()
		{
			await Semaphore.WaitAsync();
			TimeSpan cached;
			try
			{
				if (!cachedTimeCorrection.HasValue)
				{
					await refreshNowAsync();
				}
				cached = cachedTimeCorrection.Value;
			}
			finally
			{
				Semaphore.Release();
			}

			return cached;
		}

		static async Task refreshNowAsync()
		{
			DateTimeOffset serverTime = await ServerTimeProvider.GetCurrentTimeAsync();
			cachedTimeCorrection = serverTime - DateTimeOffset.UtcNow;
		}

		/// <summary>
		/// Forces a new server fetch; a failure is only logged, and the previous correction stays
		/// in place.
		/// </summary>
		public static async void RefreshTimeCorrectionAsync()
		{
			await Semaphore.WaitAsync();

			try
			{
				await refreshNowAsync();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(new Exception("It wasn't possible to sync the correction minutes", ex));
			}
			finally
			{
				Semaphore.Release();
			}
		}
	}
}
