/*
 * Drives AuthenticationLock with a settable clock to check the attempts left, a lock period that
 * doubles on each new lock, a permanent lock, and the reset on success.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Site;

namespace Amplia.Tests;

/// <summary>
/// The lock behind a managed certificate's PIN, PUK and SMS attempts (044).
/// </summary>
public class AuthenticationLockTests
{
    private class Clock : ITimeProvider
    {
        /// <summary>
        /// A fixed start time, so each expected unlock time is computed from the same Now that the
        /// lock used.
        /// </summary>
        public DateTimeOffset Now { get; set; } = new DateTimeOffset(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);
    }

    private static readonly AuthenticationLockOptions Options = new() { MaxFailedAttempts = 3, InitialLockPeriodMinutes = 15 };

    [Fact]
    public void LocksAfterTheLastAttemptAndDoublesThePeriodEachTime()
    {
        var clock = new Clock();
        var lck = new AuthenticationLock();

        // One failure out of MaxFailedAttempts 3 leaves 2 attempts.
        lck.RegisterFailure(clock, Options, out var state);
        Assert.Equal(2, state.AttemptsRemaining);
        lck.RegisterFailure(clock, Options, out _);
        lck.RegisterFailure(clock, Options, out state);
        Assert.True(state.IsLocked);
        // The third failure locks for InitialLockPeriodMinutes: 12:00 plus 15 minutes gives 12:15.
        Assert.Equal(clock.Now.AddMinutes(15), state.UnlocksOn);

        clock.Now = clock.Now.AddMinutes(16);
        // At 16 minutes the 15-minute lock has passed, so CheckLocked reports unlocked and gives
        // back all 3 attempts.
        Assert.False(lck.CheckLocked(clock, Options, out state));
        Assert.Equal(3, state.AttemptsRemaining);
        for (var i = 0; i < 3; i++) lck.RegisterFailure(clock, Options, out state);
        // The second lock lasts 15 × 2 = 30 minutes from the moment of the third new failure.
        Assert.Equal(clock.Now.AddMinutes(30), state.UnlocksOn);
    }

    [Fact]
    public void PermanentLockHasNoUnlockTimeAndSuccessResets()
    {
        var clock = new Clock();
        var options = new AuthenticationLockOptions { MaxFailedAttempts = 1, LockPermanently = true };
        var lck = new AuthenticationLock();

        lck.RegisterFailure(clock, options, out var state);
        clock.Now = clock.Now.AddYears(50);
        // Fifty years later the lock still holds, because LockPermanently is set; no unlock time
        // is given.
        Assert.True(lck.CheckLocked(clock, options, out state));
        Assert.Null(state.UnlocksOn);

        lck.RegisterSuccess();
        Assert.False(lck.CheckLocked(clock, options, out state));
        // RegisterSuccess also clears the count of locks, as well as the lock itself.
        Assert.Equal(0, lck.LockCount);
    }
}
