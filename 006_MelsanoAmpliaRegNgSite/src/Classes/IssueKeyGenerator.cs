/*
 * Produces numeric issue passwords. Each call draws only the digits 0 to 9 from a SecureRandom,
 * with the length read from OrderConfig.IssuePasswordLength; a length of 8, for example, gives a
 * value like "40917253".
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Amplia.Api;
using Melsano.Pki;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class IssueKeyGenerator
{
    private readonly IOptions<OrderConfig> orderConfig;

    private const string Alphabet = "0123456789";
    /// <summary>
    /// One generator per instance, reused for every password it produces.
    /// </summary>
    private readonly SecureRandom passwordGenerationRng = new SecureRandom();

    public IssueKeyGenerator(IOptions<OrderConfig> orderConfig)
    {
        this.orderConfig = orderConfig;
    }

    public string Generate()
    {
        return passwordGenerationRng.NextPassword(Alphabet, orderConfig.Value.IssuePasswordLength);
    }
}
