using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;


namespace Melsano.Abstractions
{

	#pragma warning disable 1591


	/// <summary>
	/// Provides time-based delays from a given data source.
	/// </summary>
	public interface IDelayProvider
	{


		/// <summary>
		/// Delays the current task for the specified amount of time.
		/// </summary>
		/// <param name="delay"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[NotNull]
		Task Delay(TimeSpan delay, CancellationToken cancellationToken = default(CancellationToken));

	}


	/// <summary>
	/// Provides extension methods for working with IDelayProvider objects.
	/// </summary>
	public static class DelayProviderExtensions
	{


		/// <summary>
		/// Delays the current task for the specified amount of time.
		/// </summary>
		/// <param name="delayProvider"></param>
		/// <param name="millisecondsDelay"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[NotNull]
		public static Task Delay([NotNull] this IDelayProvider delayProvider, int millisecondsDelay, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The milliseconds are passed to the provider as a TimeSpan, so whatever rules the
			// implementation applies to TimeSpan values also hold here; 1500 becomes a span of 1.5
			// seconds. The cancellation token is passed through unchanged, and the provider's task
			// is returned as it stands.
			return delayProvider.Delay(TimeSpan.FromMilliseconds(millisecondsDelay), cancellationToken);
		}


	}


	#pragma warning restore 1591


}
