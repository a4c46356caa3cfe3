using System;
using JetBrains.Annotations;


namespace Melsano.Abstractions
{
	#pragma warning disable 1591


	/// <summary>
	/// Provides the current time from a given data source.
	/// </summary>
	public interface ITimeProvider
	{


		/// <summary>
		/// Gets the current date and time.
		/// </summary>
		DateTimeOffset Now { get; }

	}


	/// <summary>
	/// Provides extension methods for working with ITimeProvider objects.
	/// </summary>
	public static class TimeProviderExtensions
	{


		/// <summary>
		/// Gets the number of milliseconds until a certain date following the time provider's now.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		[CanBeNull]
		public static int GetMillisecondsUntil([NotNull] this ITimeProvider timeProvider, DateTimeOffset date)
		{
			// Positive when date lies ahead of Now and negative when it has passed. Goes through
			// the long overload first so an out-of-range span can be detected before narrowing.
			var ms = timeProvider.GetMillisecondsUntilLong(date);
			// The 32-bit range covers roughly 24.8 days either way (2,147,483,647 ms); anything
			// beyond that is rejected rather than silently wrapped by the cast.
			if(ms > Int32.MaxValue || ms < Int32.MinValue) throw new Exception($"There are {ms} ms until {date}, which cannot be expressed in a 32-bit signed integer (hint: use GetMillisecondsUntilLong() instead)");
			return (int) ms;
		}


		/// <summary>
		/// Gets the number of milliseconds until a certain date following the time provider's now.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		[CanBeNull]
		public static long GetMillisecondsUntilLong([NotNull] this ITimeProvider timeProvider, DateTimeOffset date)
		{
			// The cast truncates toward zero, so 1.9 ms gives 1 and -1.9 ms gives -1. Now is read
			// once per call, so two calls can differ slightly.
			return (long)(date - timeProvider.Now).TotalMilliseconds;
		}


		/// <summary>
		/// Gets the number of milliseconds until a certain date following the time provider's now.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		[CanBeNull]
		public static int? GetMillisecondsUntil([NotNull] this ITimeProvider timeProvider, DateTimeOffset? date)
		{
			// An empty date gives an empty result instead of throwing; a present value still
			// throws when it is out of the 32-bit range.
			if(!date.HasValue) return null;
			return TimeProviderExtensions.GetMillisecondsUntil(timeProvider, date.Value);
		}


		/// <summary>
		/// Gets the number of milliseconds until a certain date following the time provider's now.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		[CanBeNull]
		public static long? GetMillisecondsUntilLong([NotNull] this ITimeProvider timeProvider, DateTimeOffset? date)
		{
			// An empty date gives an empty result; otherwise the result is the same as the
			// non-nullable overload.
			if(!date.HasValue) return null;
			return TimeProviderExtensions.GetMillisecondsUntilLong(timeProvider, date.Value);
		}


		/// <summary>
		/// Gets the time that is a number of milliseconds in the future relative to now, from a given time provider.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="milliseconds"></param>
		/// <returns></returns>
		public static DateTimeOffset GetTimeFromNow([NotNull] this ITimeProvider timeProvider, int milliseconds)
		{
			// Negative values give a moment in the past. AddMilliseconds throws if the result
			// falls outside the range DateTimeOffset can hold.
			return timeProvider.Now.AddMilliseconds(milliseconds);
		}


		/// <summary>
		/// Gets the time that is a number of milliseconds in the future relative to now, from a given time provider.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="milliseconds"></param>
		/// <returns></returns>
		public static DateTimeOffset GetTimeFromNow([NotNull] this ITimeProvider timeProvider, long milliseconds)
		{
			// AddMilliseconds takes a double, so the long is widened; values too large for
			// DateTimeOffset make it throw.
			return timeProvider.Now.AddMilliseconds(milliseconds);
		}


		/// <summary>
		/// Gets the time that is a number of milliseconds in the future relative to now, from a given time provider.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="milliseconds"></param>
		/// <returns></returns>
		[CanBeNull]
		public static DateTimeOffset? GetTimeFromNow([NotNull] this ITimeProvider timeProvider, int? milliseconds)
		{
			// An empty span gives an empty moment, so an absent timeout passes straight through.
			if(!milliseconds.HasValue) return null;
			return TimeProviderExtensions.GetTimeFromNow(timeProvider, milliseconds.Value);
		}


		/// <summary>
		/// Gets the time that is a number of milliseconds in the future relative to now, from a given time provider.
		/// </summary>
		/// <param name="timeProvider"></param>
		/// <param name="milliseconds"></param>
		/// <returns></returns>
		[CanBeNull]
		public static DateTimeOffset? GetTimeFromNow([NotNull] this ITimeProvider timeProvider, long? milliseconds)
		{
			// An empty span gives an empty moment.
			if(!milliseconds.HasValue) return null;
			return TimeProviderExtensions.GetTimeFromNow(timeProvider, milliseconds.Value);
		}


	}


	#pragma warning restore 1591


}
