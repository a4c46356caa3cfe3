/*
 * Reads and builds custom-scheme app URIs for certificate issuing. ParseUriParameters requires the
 * scheme prefix and the issue host, then reads endpoint, secret and returnUri from the query
 * through parseQueryParameters. CreateCertificateIssueUriV1 does the reverse: it writes those
 * values through createQueryParametersString. CreateAndroidIntentUri rewraps such a URI as an
 * Android intent link.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Amplia.Api.UriQuery
{
    /// <summary>Parser for valid Amplia URIs.</summary>
    public static class UriQueryParser
    {
        /// <summary>Amplia URI scheme prefix.</summary>
        public const string AmpliaSchemePrefix = "amplia-";

        /// <summary>Parses Amplia URIs</summary>
        public static UriQueryParameters ParseUriParameters(System.Uri uri)
        {
            // System.Uri reports schemes in lowercase, so mixed-case input still matches the
            // lowercase prefix.
            if (!uri.Scheme.StartsWith(AmpliaSchemePrefix))
                throw new UnrecognizedSchemeException(uri.Scheme);

            switch (uri.Host)
            {
                case AmpliaCertificateIssueHost:
                    {
                        // Names are matched ignoring case, so Secret and SECRET are both found.
                        // When a name repeats in the query, parseQueryParameters keeps the last
                        // value.
                        var parameters = new Dictionary<string, string>(parseQueryParameters(uri), System.StringComparer.OrdinalIgnoreCase);
                        // A missing key leaves its variable null; a returnUri that is null or
                        // empty gives a null ReturnUri.
                        parameters.TryGetValue("endpoint", out var endpoint);
                        parameters.TryGetValue("secret", out var secret);
                        parameters.TryGetValue("returnUri", out var returnUri);
                        return new CertificateIssueQueryParameters(
                            endpoint: new System.Uri(endpoint),
                            secret: secret,
                            returnUri: string.IsNullOrEmpty(returnUri) ? null : new System.Uri(returnUri)
                        );
                    }

                default:
                    throw new UnknownQueryParametersHostException(uri.Host);
            }
        }

        public static bool TryParseUriParameters(System.Uri uri, out UriQueryParameters parameters)
        {
            try
            {
                parameters = ParseUriParameters(uri);
                return true;
            }
            catch (QueryParametersParseException)
            {
                parameters = null;
                return false;
            }
        }

        public const string AmpliaCertificateIssueHost = "issue";

        /// <summary>
        /// With app code xyz, the scheme is the prefix followed by xyz and the host is issue. The
        /// query holds v=1, endpoint and secret, plus returnUri only when it is set.
        /// </summary>
        public static System.Uri CreateCertificateIssueUriV1(string appSchemeCode, CertificateIssueQueryParameters parameters)
        {
            var queryParameters = new Dictionary<string, string>();
            queryParameters["v"] = $"{1}";
            // Query names come from the property names with the first letter lowercased, so
            // Endpoint becomes endpoint, which is the name the parser looks up.
            queryParameters[toCamel(nameof(CertificateIssueQueryParameters.Endpoint))] = parameters.Endpoint.AbsoluteUri;
            queryParameters[toCamel(nameof(CertificateIssueQueryParameters.Secret))] = parameters.Secret;
            if (parameters.ReturnUri != null)
                queryParameters[toCamel(nameof(CertificateIssueQueryParameters.ReturnUri))] = parameters.ReturnUri.AbsoluteUri;

            return new System.Uri(
                AmpliaSchemePrefix + appSchemeCode +
                "://" + AmpliaCertificateIssueHost +
                createQueryParametersString(queryParameters)
                );
        }

        /// <summary>
        /// Keeps the host and the query, moves the scheme into the Intent fragment, and sets
        /// S.browser_fallback_url to the escaped fallback. The fallback is left empty when none is
        /// given, and the path is dropped.
        /// </summary>
        public static System.Uri CreateAndroidIntentUri(System.Uri uri, System.Uri fallbackUri = null)
        {
            var escapedFallback = fallbackUri == null ? string.Empty : System.Uri.EscapeDataString(fallbackUri.AbsoluteUri);
            return new System.Uri("intent://" + uri.Host + uri.Query + "#Intent;scheme=" + uri.Scheme + ";S.browser_fallback_url=" + escapedFallback + ";end");
        }

        private static Dictionary<string, string> parseQueryParameters(System.Uri uri)
        {
            var parameters = new Dictionary<string, string>();
            // Uri.Query includes the leading ?, so a query that is only ? counts as empty.
            if (string.IsNullOrEmpty(uri.Query) || string.IsNullOrEmpty(uri.Query.Substring(1)))
                return parameters;

            var pairs = uri.Query.Substring(1).Split('&');
            foreach (var pair in pairs)
            {
                // Pairs without exactly one = are dropped, for example flag or a=b=c. Only values
                // are unescaped; names are taken as written.
                var name_value = pair.Split('=');
                if (name_value.Length == 2)
                    parameters[name_value[0]] = System.Uri.UnescapeDataString(name_value[1]);
            }
            return parameters;
        }

        private static string createQueryParametersString(Dictionary<string, string> parameters)
        {
            var strings = new List<string>();
            foreach (var name in parameters.Keys)
                strings.Add(name + "=" + System.Uri.EscapeDataString(parameters[name]));

            // An empty dictionary still produces a bare ?.
            return "?" + string.Join("&", strings);
        }

        /// <summary>
        /// Lowercases only the first character; an empty name throws on name[0].
        /// </summary>
        private static string toCamel(string name)
            => name[0].ToString().ToLower() + name.Substring(1);
    }
}
