/*
 * Maps a time to its step index counted from a start time, the Unix epoch by default, and maps an
 * index back to the start of its step. Negative offsets round down, e.g. -1 s with 30 s steps
 * gives (-1-29)/30 = -1, while 59 s gives 1.
 */
using System;

namespace Melsano.CrossAuthenticator.Otp
{
	internal class TotpCounter
	{
		readonly long mTimeStepSeconds;
		readonly long mStartTimeUnixSeconds;

		public DateTimeOffset StartTime { get; }
		public TimeSpan TimeStep { get; }

		public TotpCounter(TimeSpan timeStep) : this(timeStep, DateTimeOffset.FromUnixTimeSeconds(0))
		{
		}

		public TotpCounter(TimeSpan timeStep, DateTimeOffset startTime)
		{
			TimeStep = timeStep;
			StartTime = startTime;

			this.mTimeStepSeconds = (int)timeStep.TotalSeconds;
			this.mStartTimeUnixSeconds = startTime.ToUnixTimeSeconds();
		}

		public long GetValueAtTime(DateTimeOffset datetime)
		{
			long timespan = datetime.ToUnixTimeSeconds() - mStartTimeUnixSeconds;
			if (timespan >= 0)
			{
				return timespan / mTimeStepSeconds;
			}
			else
			{
				return (timespan - (mTimeStepSeconds - 1)) / mTimeStepSeconds;
			}
		}

		public DateTimeOffset GetValueStartTime(long value)
		{
			return DateTimeOffset.FromUnixTimeSeconds(mStartTimeUnixSeconds + value * mTimeStepSeconds);
		}
	}
}
