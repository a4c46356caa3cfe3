namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// The outcome of completing a signature: the signed content and the argument the signature was
/// started with.
/// </summary>
public class CompleteSignatureResponseDto
{
    public SignatureCallbackArgument CallbackArgument { get; set; }
    public Stream Content { get; set; }
}
