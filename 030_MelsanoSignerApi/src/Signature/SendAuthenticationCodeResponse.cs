namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Which field is filled depends on the channel the code was sent through.
/// </summary>
public class SendAuthenticationCodeResponse
{
    /// <summary>
    /// Last digits of the recipient phone number.
    /// </summary>
    public string RecipientPhoneLastDigits { get; set; }

    /// <summary>
    /// E-mail address of the recipient of the Authentication Code (if the recipient is through e-mail).
    /// </summary>
    public string Email { get; set; }
}
