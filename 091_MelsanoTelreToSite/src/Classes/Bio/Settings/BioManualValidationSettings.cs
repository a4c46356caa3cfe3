/*
 * Holds the manual validation configuration: an instance kill-switch, a default for subscriptions,
 * analyst and validation timeouts, wait-screen timings and manager conflict resolution options.
 * Each timing is stored as a TimeSpan and exposed again as a double in minutes or seconds, whose
 * getter and setter both work on that same TimeSpan. IsEnabledFor combines the instance switch
 * with a subscription's toggle. Validate checks the rules that span several settings against the
 * bio API session expiration and the cleanup grace period, and it throws on the first rule that
 * fails.
 */
using System;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings;

public class BioManualValidationSettings {
    /// <summary>Instance-level kill-switch; gates whether the feature is reachable at all.</summary>
    public bool Enabled { get; set; }

    /// <summary>Applies to subscriptions whose own toggle is not set.</summary>
    public bool DefaultEnabledOnSubscriptions { get; set; }

    public TimeSpan ValidationTimeout { get; set; } = TimeSpan.FromMinutes(4);
    /// <summary>
    /// Setting 4.5 stores 4 minutes 30 seconds, and reading returns the fractional total rather
    /// than only the minutes part.
    /// </summary>
    public double ValidationTimeoutMinutes {
        get => ValidationTimeout.TotalMinutes;
        set => ValidationTimeout = TimeSpan.FromMinutes(value);
    }

    /// <summary>
    /// The default is one minute, but its companion property is in seconds, so it reads back as 60.
    /// </summary>
    public TimeSpan AnalystResponseTimeout { get; set; } = TimeSpan.FromMinutes(1);
    public double AnalystResponseTimeoutSeconds {
        get => AnalystResponseTimeout.TotalSeconds;
        set => AnalystResponseTimeout = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    /// Validate requires this to be above zero whenever the instance switch is on.
    /// </summary>
    public TimeSpan AnalystPresenceTimeout { get; set; } = TimeSpan.FromMinutes(3);
    public double AnalystPresenceTimeoutSeconds {
        get => AnalystPresenceTimeout.TotalSeconds;
        set => AnalystPresenceTimeout = TimeSpan.FromSeconds(value);
    }

    public bool ShowMatchLevelToAnalysts { get; set; }

    public TimeSpan WaitScreenEscalationDelay { get; set; } = TimeSpan.FromSeconds(45);
    public double WaitScreenEscalationDelaySeconds {
        get => WaitScreenEscalationDelay.TotalSeconds;
        set => WaitScreenEscalationDelay = TimeSpan.FromSeconds(value);
    }

    public TimeSpan WaitScreenGenericMessageInterval { get; set; } = TimeSpan.FromSeconds(5);
    public double WaitScreenGenericMessageIntervalSeconds {
        get => WaitScreenGenericMessageInterval.TotalSeconds;
        set => WaitScreenGenericMessageInterval = TimeSpan.FromSeconds(value);
    }

    public TimeSpan WaitScreenExplicitMessageInterval { get; set; } = TimeSpan.FromSeconds(10);
    public double WaitScreenExplicitMessageIntervalSeconds {
        get => WaitScreenExplicitMessageInterval.TotalSeconds;
        set => WaitScreenExplicitMessageInterval = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    /// Fractional seconds are kept: the default reads back as 2.5 through the seconds property.
    /// </summary>
    public TimeSpan WaitScreenPollInterval { get; set; } = TimeSpan.FromSeconds(2.5);
    public double WaitScreenPollIntervalSeconds {
        get => WaitScreenPollInterval.TotalSeconds;
        set => WaitScreenPollInterval = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    /// Unlike most of the wait-screen timings this is exposed in minutes, and Validate's error
    /// message reports it under that minutes name.
    /// </summary>
    public TimeSpan WaitScreenEstimateWindow { get; set; } = TimeSpan.FromMinutes(10);
    public double WaitScreenEstimateWindowMinutes {
        get => WaitScreenEstimateWindow.TotalMinutes;
        set => WaitScreenEstimateWindow = TimeSpan.FromMinutes(value);
    }

    public TimeSpan AbandonmentTimeout { get; set; } = TimeSpan.FromMinutes(1);
    public double AbandonmentTimeoutSeconds {
        get => AbandonmentTimeout.TotalSeconds;
        set => AbandonmentTimeout = TimeSpan.FromSeconds(value);
    }

    public TimeSpan TimeoutGracePeriod { get; set; } = TimeSpan.FromSeconds(15);
    public double TimeoutGracePeriodSeconds {
        get => TimeoutGracePeriod.TotalSeconds;
        set => TimeoutGracePeriod = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    /// Starts as a new instance, so its Enabled default of true applies to Validate's round count
    /// unless configuration changes it.
    /// </summary>
    public BioManualValidationManagerConflictResolutionSettings ManagerConflictResolution { get; set; } = new();

    /// <summary>
    /// Effective gate against a subscription's entitlement: Enabled (instance) must be on, and so must the subscription's
    /// toggle, or <see cref="DefaultEnabledOnSubscriptions"/> when the toggle is not set.
    /// </summary>
    public bool IsEnabledFor(Subscription subscription) {
        // A null BioManualValidationsEnabled on the subscription falls through to
        // DefaultEnabledOnSubscriptions.
        return IsEnabledFor(subscription.BioManualValidationsEnabled);
    }

    public bool IsEnabledFor(bool? subscriptionToggle) {
        // An instance switch that is off wins over every subscription toggle, including an
        // explicit true.
        if (!Enabled) return false;
        return subscriptionToggle ?? DefaultEnabledOnSubscriptions;
    }

    /// <summary>
    /// Invariants that span multiple settings, so properties cannot enforce them on their own. Throws when an invariant
    /// would be violated.
    /// </summary>
    public void Validate(TimeSpan bioApiSessionExpiration, TimeSpan cleanupExpirationGracePeriod, bool authenticationVerifyFaceIdentityExternallyOnNoMatch) {
        // While the feature is off no rule is checked, so inconsistent timeouts are accepted until
        // it is turned on.
        if (!Enabled) return;

        // The two NoMatch strategies are exclusive at the instance level; this check runs before
        // the timeout checks.
        if (authenticationVerifyFaceIdentityExternallyOnNoMatch) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(Enabled)} and Bio.AuthenticationVerifyFaceIdentityExternallyOnNoMatch cannot both be true at the instance level: the two NoMatch handling strategies are mutually exclusive. Disable one of them.");
        }

        // Zero counts as invalid, as it does for the next two checks.
        if (AnalystPresenceTimeout <= TimeSpan.Zero) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(AnalystPresenceTimeout)} ({AnalystPresenceTimeout}) must be greater than zero.");
        }

        if (AbandonmentTimeout <= TimeSpan.Zero) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(AbandonmentTimeout)} ({AbandonmentTimeout}) must be greater than zero.");
        }

        if (WaitScreenEstimateWindow <= TimeSpan.Zero) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(WaitScreenEstimateWindowMinutes)} ({WaitScreenEstimateWindow.TotalMinutes}) must be greater than zero.");
        }

        // The validation timeout must cover one analyst response timeout per analyst round, with one more round when
        // manager conflict resolution is enabled. Equality with the bound is allowed.
        var analystRoundMultiplier = ManagerConflictResolution.Enabled ? 4 : 3;
        // Example with defaults: a 1-minute response timeout and conflict resolution on give a
        // multiplier of 4, so ValidationTimeout must be at least 4 minutes, and the default of
        // exactly 4 passes. With conflict resolution off, 3 minutes would be enough.
        if (ValidationTimeout < AnalystResponseTimeout * analystRoundMultiplier) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(ValidationTimeout)} ({ValidationTimeout}) must be at least {analystRoundMultiplier} times " +
                $"Bio.ManualValidation.{nameof(AnalystResponseTimeout)} ({AnalystResponseTimeout}).");
        }

        // Strict inequality: the validation, including its grace period, must end before the bio API session's deadline.
        var verificationDeadline = bioApiSessionExpiration - cleanupExpirationGracePeriod;
        // Example: ValidationTimeout 4 minutes plus a 15-second grace period is 4:15, so session
        // expiration minus the cleanup grace period must exceed 4:15; exactly 4:15 throws.
        if (ValidationTimeout + TimeoutGracePeriod >= verificationDeadline) {
            throw new InvalidOperationException($"Bio.ManualValidation.{nameof(ValidationTimeout)} ({ValidationTimeout}) + Bio.ManualValidation.{nameof(TimeoutGracePeriod)} ({TimeoutGracePeriod}) " +
                $"must be less than Bio.BioApiSessionExpiration ({bioApiSessionExpiration}) - Bio.CleanupExpirationGracePeriod ({cleanupExpirationGracePeriod}).");
        }
    }
}

/// <summary>
/// Reached through ManagerConflictResolution; in the settings class only Enabled is read, where it
/// adds a fourth analyst round to the timeout bound.
/// </summary>
public class BioManualValidationManagerConflictResolutionSettings {
    public bool NotSureEscalatesToManager { get; set; }

    /// <summary>
    /// Defaults to true, so the stricter four-round bound applies unless this is turned off.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public bool ShowVerdictAuthorsToManagers { get; set; }
    public bool ShowMatchLevelToManagers { get; set; } = true;
}
