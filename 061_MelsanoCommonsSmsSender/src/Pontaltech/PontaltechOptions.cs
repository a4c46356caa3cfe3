namespace Melsano.Commons.SmsSender.Pontaltech;

/// <summary>
/// Settings of the Pontaltech gateway (as the sites' provider catalog names them).
/// </summary>
public class PontaltechOptions
{
    public string User { get; set; }

    public string Password { get; set; }

    public string Endpoint { get; set; }
}
