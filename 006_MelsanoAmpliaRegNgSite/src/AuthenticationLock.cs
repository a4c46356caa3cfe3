using Melsano.Abstractions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site
{
    public class AuthenticationLockOptions
    {
        /// <summary>
        /// Max failed attempts before lock
        /// </summary>
        public int MaxFailedAttempts { get; set; }

        /// <summary>
        /// Lock period initial value
        /// </summary>
        public TimeSpan InitialLockPeriod { get; set; }

        /// <summary>
        /// Duplex of InitialLockPeriod to expose it in configuration files
        /// </summary>
        public double InitialLockPeriodMinutes
        {
            // Lets configuration set the period in minutes. For example, 2.5 becomes 2 minutes 30
            // seconds.
            get => InitialLockPeriod.TotalMinutes;
            set => InitialLockPeriod = TimeSpan.FromMinutes(value);
        }
    }

    public class AuthenticationLockState
    {
        /// <summary>
        /// Is user locked
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// How many attempts remaining before lock
        /// </summary>
        public int AttemptsRemaining { get; private set; }

        /// <summary>
        /// When locked, time when user will be unlocked
        /// </summary>
        public DateTimeOffset? UnlocksOn { get; private set; }

        public AuthenticationLockState(bool isLocked, int attemptsRemaining, DateTimeOffset? unlocksOn)
        {
            IsLocked = isLocked;
            AttemptsRemaining = attemptsRemaining;
            UnlocksOn = unlocksOn;
        }
    }

    /// <summary>
    /// Manages lock on protected resources
    /// </summary>
    [Owned()]
    public class AuthenticationLock
    {
        /// <summary>
        /// Upper limit on the doubled lock period, about one hundred years.
        /// </summary>
        static readonly TimeSpan MaxLockPeriod = TimeSpan.FromDays(36524);
        /// <summary>
        /// Sentinel meaning no lock is active. It is compared by value, so it must never be a real
        /// unlock time.
        /// </summary>
        static readonly DateTimeOffset NotLocked = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Number of failed attempts
        /// </summary>
        [JsonProperty("fat")]
        public int FailedAttempts { get; set; }

        /// <summary>
        /// Number of times the user has surpassed MaxFailedAttempts
        /// </summary>
        [JsonProperty("lkc")]
        public int LockCount { get; set; }

        /// <summary>
        /// When locked, defines the time in UTC when user will be unlocked
        /// </summary>
        [JsonProperty("lku")]
        public DateTime LockedUntilUtc
        {
            get => LockedUntil.UtcDateTime;
            // The stored value is read as UTC. LockedUntil itself is not persisted.
            set => LockedUntil = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// When locked, defines the time when user will be unlocked
        /// </summary>
        [NotMapped()]
        [JsonIgnore()]
        public DateTimeOffset LockedUntil { get; set; } = NotLocked;


        public bool CheckLocked(ITimeProvider timeProvider, AuthenticationLockOptions options, out AuthenticationLockState state)
        {
            // An expired lock clears the failure count but keeps LockCount, so the next lock is
            // still longer.
            if (LockedUntil != NotLocked && timeProvider.Now > LockedUntil)
                reset(resetLockCount: false);

            state = GetState(timeProvider, options);
            return state.IsLocked;
        }

        public void Unlock()
        {
            // LockCount is kept, so a manual unlock does not shorten later locks. Only
            // RegisterSuccess resets it.
            reset(resetLockCount: false);
        }

        public AuthenticationLockState GetState(ITimeProvider timeProvider, AuthenticationLockOptions options)
        {
            bool isLocked;
            int attemptsRemaining;
            DateTimeOffset? unlocksOn;

            // With no lock, the remaining attempts are the configured maximum minus the failures
            // so far. If MaxFailedAttempts is zero, the result is zero or negative.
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
                unlocksOn = LockedUntil;
            }

            return new AuthenticationLockState(isLocked, attemptsRemaining, unlocksOn);
        }

        public void RegisterSuccess()
        {
            reset(resetLockCount: true);
        }

        void reset(bool resetLockCount)
        {
            LockedUntil = NotLocked;
            FailedAttempts = 0;
            if (resetLockCount)
                LockCount = 0;
        }

        public void RegisterFailure(ITimeProvider timeProvider, AuthenticationLockOptions options, out AuthenticationLockState state)
        {
            FailedAttempts++;
            // Each failure at or past the threshold adds to LockCount and starts a new lock from
            // now.
            if (FailedAttempts >= options.MaxFailedAttempts)
            {
                LockCount++;
                var now = timeProvider.Now;
                // The period doubles with each lock. For example, with 5 minutes initially the
                // third lock lasts 5 × 2² = 20 minutes. The clamp is applied in double before the
                // cast to long, so large counts cannot overflow.
                LockedUntil = now.AddTicks((long)Math.Min(options.InitialLockPeriod.Ticks * Math.Pow(2, LockCount - 1), MaxLockPeriod.Ticks));
            }
            state = GetState(timeProvider, options);
        }
    }
}
