using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Stores a row for an issued OTP and its issued code.
/// </summary>
public record IssuedOtp(OrderOtp Entity, int Code);
