using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A document signature to complete: either the signer's signature bytes for a started process
/// (its token or its argument) or a file already signed elsewhere.
/// </summary>
public class CompleteSignatureDto
{
    public Document Document { get; set; }
    public User User { get; set; }
    public string CallbackArgumentToken { get; set; }
    public SignatureCallbackArgument CallbackArgument { get; set; }
    public byte[] Signature { get; set; }
    public byte[] SignedFile { get; set; }
    public bool TrustCertificateIdentifier { get; set; }
    public bool SignedViaTelrivik { get; set; }

    public static CompleteSignatureDto FromSignedFile(Document document, byte[] signedFile, SignatureCallbackArgument callbackArgument, User user)
        => new()
        {
            Document = document,
            SignedFile = signedFile,
            CallbackArgument = callbackArgument,
            User = user,
        };
}
