/*
 * Remote fast signature request with extra OAuth, provider and session fields; file and saving
 * options are inherited.
 */
namespace Melsano.Signer.Api.Signature;

public class TspFastSignatureRequest : RemoteFastSignatureRequest
{
    //For OAuth attempt
    public string Code { get; set; }

    public string State { get; set; }

    public string EncodedSession { get; set; }
    
    public bool ViaCloudhub { get; set; }

    public string Provider { get; set; }

    public bool KeepSessionActive { get; set; }

    //For Norletra personal attempt
    public string SessionId { get; set; }

    public string SessionKey { get; set; }

    /// <summary>
    /// Redeclaring Title hides BaseRemoteFastSignatureRequest.Title, so the two are separate
    /// properties.
    /// </summary>
    public string Title { get; set; }
}
