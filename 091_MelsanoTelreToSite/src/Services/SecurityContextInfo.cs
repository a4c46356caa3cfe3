/*
 * Immutable record that bundles a SecurityContext with a SubscriptionTrustArbitrator so both
 * travel together as one value.
 */
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services;

public record SecurityContextInfo(SecurityContext Context, SubscriptionTrustArbitrator TrustArbitrator);
