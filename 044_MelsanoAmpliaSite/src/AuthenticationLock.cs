/*
 * Tracks failed authentication attempts for an owning entity and turns them into timed or
 * permanent locks. Callers use CheckLocked before an attempt, which first clears an expired lock.
 * They then report the outcome through RegisterFailure or RegisterSuccess. CheckLocked and
 * RegisterFailure both return a state built by GetState. The end time, failure count and lock
 * count are the only state, and two sentinel dates mark "not locked" and "locked for good".
 */
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site;

/// <summary>
/// Settings read by the lock; InitialLockPeriodMinutes is a minutes view of InitialLockPeriod, so
/// either one can be bound from configuration.
/// </summary>
public class AuthenticationLockOptions
{
    public int MaxFailedAttempts { get; set; }
    public bool LockPermanently { get; set; }
    public TimeSpan InitialLockPeriod { get; set; }

    public double InitialLockPeriodMinutes
    {
        get => InitialLockPeriod.TotalMinutes;
        set => InitialLockPeriod = TimeSpan.FromMinutes(value);
    }

    public AuthenticationLockOptions()
    {
    }
}

/// <summary>
/// Snapshot handed to callers; UnlocksOn is null both when unlocked and when locked permanently.
/// </summary>
public class AuthenticationLockState(bool isLocked, int attemptsRemaining, DateTimeOffset? unlocksOn)
{
    public bool IsLocked { get; private set; } = isLocked;
    public int AttemptsRemaining { get; private set; } = attemptsRemaining;
    public DateTimeOffset? UnlocksOn { get; private set; } = unlocksOn;
}

[Owned]
public class AuthenticationLock
{
    /// <summary>
    /// Caps a timed lock at about a hundred years, so the repeated doubling in RegisterFailure
    /// cannot grow past a usable tick count.
    /// </summary>
    private static readonly TimeSpan MaxLockPeriod = TimeSpan.FromDays(36524);
    private static readonly DateTimeOffset NotLocked = Constants.BogusPastDate;
    private static readonly DateTimeOffset PermanentlyLocked = Constants.BogusFutureDate;

    [NotMapped, JsonIgnore]
    public DateTimeOffset LockedUntil { get; set; } = NotLocked;
    
    [JsonProperty("fat")]
    public int FailedAttempts { get; set; }
    
    [JsonProperty("lkc")]
    public int LockCount { get; set; }
    
    /// <summary>
    /// Persisted form of LockedUntil; the getter converts it to UTC and the setter reads the stored
    /// value as UTC.
    /// </summary>
    [JsonProperty("lku")]
    public DateTime LockedUntilUtc
    {
        get => LockedUntil.UtcDateTime;
        set => LockedUntil = new DateTimeOffset(value, TimeSpan.Zero);
    }

    public bool CheckLocked(ITimeProvider timeProvider, AuthenticationLockOptions options, out AuthenticationLockState state)
    {
        // An expired lock is cleared here but LockCount is kept, so the next lock lasts twice as
        // long.
        if (LockedUntil != NotLocked && timeProvider.Now > LockedUntil)
            reset(false);

        state = GetState(timeProvider, options);
        return state.IsLocked;
    }

    public AuthenticationLockState GetState(ITimeProvider timeProvider, AuthenticationLockOptions options)
    {
        bool isLocked;
        int attemptsRemaining;
        DateTimeOffset? unlocksOn;
        
        if (LockedUntil == NotLocked)
        {
            isLocked = false;
            attemptsRemaining = options.MaxFailedAttempts - FailedAttempts;
            unlocksOn = null;
        }
        else if (timeProvider.Now > LockedUntilUtc)
        {
            isLocked = false;
            attemptsRemaining = options.MaxFailedAttempts;
            unlocksOn = null;
        }
        else
        {
            isLocked = true;
            attemptsRemaining = 0;
            unlocksOn = LockedUntil != PermanentlyLocked ? LockedUntil : null;
        }

        return new AuthenticationLockState(isLocked, attemptsRemaining, unlocksOn);
    }

    public void RegisterSuccess()
    {
        reset(true);
    }

    private void reset(bool resetLockCount)
    {
        LockedUntil = NotLocked;
        FailedAttempts = 0;
        if (resetLockCount)
            LockCount = 0;
    }

    public void RegisterFailure(ITimeProvider timeProvider, AuthenticationLockOptions options, out  AuthenticationLockState state)
    {
        if (++FailedAttempts >= options.MaxFailedAttempts)
        {
            LockCount++;
            // FailedAttempts is not cleared on locking, and LockCount returns to zero only on
            // success. With a 5-minute InitialLockPeriod, the locks last 5, 10 and then 20
            // minutes, up to the cap.
            LockedUntil = options.LockPermanently ? PermanentlyLocked : timeProvider.Now.AddTicks((long)Math.Min(options.InitialLockPeriod.Ticks * Math.Pow(2, LockCount - 1), MaxLockPeriod.Ticks));
        }

        state = GetState(timeProvider, options);
    }
}
