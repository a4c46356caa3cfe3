/*
 * An immutable record of accepted terms: version, acceptance time and hash.
 */
using System;

namespace Melsano.Signer.Site.Classes;

public sealed record SignatureConsentModel(string Version, DateTimeOffset AcceptedAt, string TermsSha256);
