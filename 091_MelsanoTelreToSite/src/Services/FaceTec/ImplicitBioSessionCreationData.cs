/*
 * Immutable positional record grouping a subscription, session type, subject identifier and
 * FaceTecSubject. DateCreated and DateEnded default to null when omitted.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public record ImplicitBioSessionCreationData(
    Guid SubscriptionId,
    FaceTecSessionTypes SessionType,
    string SubjectIdentifier,
    FaceTecSubject AuthSubject,
    DateTimeOffset? DateCreated = default,
    DateTimeOffset? DateEnded = default);
