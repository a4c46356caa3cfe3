using System;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Evidence of the signer's PIX transfer. PaymentDate is a DateTimeOffset, so it keeps its UTC
/// offset.
/// </summary>
public class PixAuthenticationModel
{
    /// <summary>
    /// Banco Central unique identifier of PIX transfer
    /// </summary>
    public string EndToEndId { get; set; }

    /// <summary>
    /// PIX key the signer received
    /// </summary>
    public string PixKey { get; set; }
    
    /// <summary>
    /// DateTimeOffset of PIX payment
    /// </summary>
    public DateTimeOffset PaymentDate { get; set; }
}
