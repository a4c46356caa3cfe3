namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;

/// <summary>
/// CompleteVerifyAsync accepts only Match, and treats every other result as a mismatch.
/// </summary>
public class NorletraBioServiceVerifyResponse
{
    // estados da digital com relação à similaridade
    public NorletraBioServiceVerifyResults Result { get; set; }
}
