/*
 * Immutable record pairing a KeepSession flag with two Transaction values, Session and
 * Liveness3dUser.
 */
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public record FaceTecSessionTransactions(bool KeepSession, Transaction Session, Transaction Liveness3dUser);
