/*
 * Immutable record pairing a CAdES timestamp with raw response bytes.
 */
using Melsano.Pki.Cades;

namespace Melsano.TelreTo.Site.Services;

public record TimestampResult(CadesTimestamp Timestamp, byte[] Response);
