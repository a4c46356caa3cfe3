using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Ticket-based PIX authentication for the public area. Only Ticket is required; UserId and
/// FlowActionId may be null.
/// </summary>
public class PublicElectronicSignaturePixAuthenticationRequest
{
    /// <summary>
    /// User id. Required for setups using shared ticket with multiple users.
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>
    /// The user authentication ticket
    /// </summary>
    [Required]
    public string Ticket { get; set; }

    /// <summary>
    /// Optional flow action Id to sign.
    /// </summary>
    public Guid? FlowActionId { get; set; }
}
