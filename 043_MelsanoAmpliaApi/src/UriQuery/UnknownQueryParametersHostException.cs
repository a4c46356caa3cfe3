/*
 * Raised when an app URI's host is not a known action; Host keeps that host and can be reassigned.
 */
namespace Melsano.Amplia.Api.UriQuery
{
    public class UnknownQueryParametersHostException : QueryParametersParseException
    {
        public string Host { get; set; }

        public UnknownQueryParametersHostException(string host) : base("Unknown uri host: " + host)
        {
            this.Host = host;
        }
    }
}
