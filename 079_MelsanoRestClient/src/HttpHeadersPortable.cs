/*
 * Copies every header of an HttpHeaders collection into a dictionary when constructed, so
 * enumeration and lookups read that copy and not the live collection. The response subclass adds a
 * key indexer and an ETag shortcut.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace Melsano.RestClient
{
    public abstract class HttpHeadersPortable : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        protected Dictionary<string, IEnumerable<string>> Headers = new Dictionary<string, IEnumerable<string>>();
        internal HttpHeadersPortable(HttpHeaders httpHeaders)
        {
            foreach (var kvp in httpHeaders)
            {
                // If a name repeats, the later entry overwrites the earlier one.
                Headers[kvp.Key] = kvp.Value;
            }
        }

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator()
        {
            return Headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Headers.GetEnumerator();
        }
    }

    public class HttpResponseHeadersPortable : HttpHeadersPortable
    {
        internal HttpResponseHeadersPortable(HttpResponseHeaders httpResponseHeaders) : base(httpResponseHeaders)
        {
        }

        /// <summary>
        /// Lookup is case-sensitive because the dictionary uses the default string comparer. A
        /// missing key gives null, and each call returns a new list, so callers cannot change the
        /// stored values.
        /// </summary>
        public List<string>? this[string key] => Headers.TryGetValue(key, out var values) ? new List<string>(values) : null;
        public string? ETag
        {
            get
            {
                var value = this["ETag"];
                return value == null ? null : value.First();
            }
        }
    }
}
