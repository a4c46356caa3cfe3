/*
 * Raised when the URI scheme lacks the expected prefix; Scheme keeps the offending value.
 */
namespace Melsano.Amplia.Api.UriQuery
{
    public class UnrecognizedSchemeException : QueryParametersParseException
    {
        public string Scheme { get; }

        public UnrecognizedSchemeException(string scheme) : base("Unknown uri scheme: " + scheme)
        {
            this.Scheme = scheme;
        }
    }
}
