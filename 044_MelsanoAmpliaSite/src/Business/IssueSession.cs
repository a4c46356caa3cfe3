using Melsano.Amplia.Api;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Site.Classes;

namespace Melsano.Amplia.Site.Business;

/// <summary>
/// Holds the state of one issuing attempt for an order, carried across the confirmation,
/// agreement-signing and key creation steps until ExpiresOn.
/// </summary>
public class IssueSession
{
    /// <summary>
    /// The order id
    /// </summary>
    public Guid OrderId { get; set; }

    /// <summary>
    /// The key size specified in the order
    /// </summary>
    public int KeySize { get; set; }

    /// <summary>
    /// The key media constraints specified in the order
    /// </summary>
    public KeyMediaFlags? KeyMediaConstraints { get; set; }

    /// <summary>
    /// If the agreement must be signed before issuing
    /// </summary>
    public bool AgreementSignatureRequired { get; set; }

    /// <summary>
    /// The actual confirm code, to be sent by email
    /// </summary>
    public int ConfirmCode { get; set; }

    /// <summary>
    /// If the session has been confirmed
    /// </summary>
    public bool IsConfirmed { get; set; }

    /// <summary>
    /// The number of possible confirm attempts remaining
    /// </summary>
    public int ConfirmAttemptsRemaining { get; set; }
        
    /// <summary>
    /// When the session will expire
    /// </summary>
    public DateTimeOffset ExpiresOn { get; set; }

    /// <summary>
    /// The CSR
    /// </summary>
    public string? Csr { get; set; }

    /// <summary>
    /// The key media where the key is being created 
    /// </summary>
    public KeyMedia? KeyMedia { get; set; }

    /// <summary>
    /// The agreement signature session
    /// </summary>
    public DocumentSignatureSession? AgreementSignatureSession { get; set; }

    /// <summary>
    /// The issue confirmation mode passed by the operator; may differ from the one specified in the order
    /// </summary>
    public IssueProcedureConfirmationModes? ConfirmationMode { get; set; }
}
