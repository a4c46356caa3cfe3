/*
 * Base of app URI parsing errors; TryParseUriParameters catches this family.
 */
using System;

namespace Melsano.Amplia.Api.UriQuery
{
    public class QueryParametersParseException : FormatException
    {
        public QueryParametersParseException(string message) : base(message) { }
    }
}
