/*
 * Holds an access token with an expiry computed locally when the token arrives.
 */
namespace Melsano.GerenciaNet.Client;

internal class BearerToken
{
    private readonly DateTimeOffset expiration;

    public string Token { get; private set; }

    public bool Valid => DateTimeOffset.Now < expiration;

    public BearerToken(string token, int expiresIn)
    {
        Token = token;
        // Example: expiresIn 3600 stays valid for 55 minutes.
        expiration = DateTimeOffset.Now.AddSeconds(expiresIn).AddMinutes(-5);
    }
}
