/// <summary>
/// Pairs a token string with its expiry instant; both are fixed at construction.
/// </summary>
public class BearerToken
{
    public string Token { get; private set; }
    public DateTimeOffset ExpiresOn { get; private set; }

    public BearerToken(string token, DateTimeOffset expiresOn)
    {
        this.Token = token;
        this.ExpiresOn = expiresOn;
    }
}
