/*
 * Internal helpers for the client: finding a PKI signature algorithm from an API identifier,
 * adding a subscription header to a request, converting between NameValueCollection and a
 * dictionary of string lists, and buffering a stream into a byte array.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Melsano.TelreTo.Client
{
    internal static class InternalExtensions
    {
        /// <summary>
        /// Adds a static member to SignatureAlgorithm itself, so callers write
        /// SignatureAlgorithm.GetInstanceByApiModel(model); the lookup uses only the identifier's
        /// OID.
        /// </summary>
        extension(Melsano.Pki.SignatureAlgorithm)
        {
            /// <summary>
            /// The PKI signature algorithm of the API's algorithm identifier, looked up by its OID.
            /// </summary>
            internal static Melsano.Pki.SignatureAlgorithm GetInstanceByApiModel(Melsano.TelreTo.Api.SignatureAlgorithmIdentifier model) =>
                Melsano.Pki.SignatureAlgorithm.GetInstanceByOid(model.Oid);
        }

        const string SubscriptionHeaderName = "X-Subscription";

        internal static System.Net.Http.HttpRequestMessage WithSubscription(this System.Net.Http.HttpRequestMessage request, Guid? subscriptionId)
        {
            // When there is no subscription, the request is returned unchanged and carries no
            // X-Subscription header.
            if (!subscriptionId.HasValue)
            {
                return request;
            }
            return request.AddHeader(SubscriptionHeaderName, subscriptionId.Value.ToString());
        }

        internal static Dictionary<string, List<string>> ToDictionary(this NameValueCollection collection)
        {
            return new Dictionary<string, List<string>>().FillFrom(collection);
        }

        internal static Dictionary<string, List<string>> FillFrom(this Dictionary<string, List<string>> items, NameValueCollection collection)
        {
            foreach (var key in collection.AllKeys)
            {
                List<string> values;
                // Values are merged, not replaced. Values for a key that is already present are
                // appended after the existing ones, so filling {a:[1]} from a collection holding
                // a=2 gives {a:[1,2]}.
                if (!items.TryGetValue(key, out values))
                {
                    values = items[key] = new List<string>();
                }
                foreach (var value in collection.GetValues(key))
                {
                    values.Add(value);
                }
            }
            return items;
        }

        internal static NameValueCollection ToNameValueCollection(this Dictionary<string, List<string>> items) {
            var c = new NameValueCollection();
            foreach (var kvp in items)
            {
                // Each value is added separately under the same key, so a list [x,y] yields one
                // key whose GetValues returns both x and y.
                foreach (var v in kvp.Value)
                {
                    c.Add(kvp.Key, v);
                }
            }
            return c;
        }

        internal static async Task<byte[]> ReadToEndAsync(this Stream stream, CancellationToken cancellationToken = default)
        {
            using (var buffer = new MemoryStream())
            {
                await stream.CopyToAsync(buffer, 81920, cancellationToken);
                return buffer.ToArray();
            }
        }
    }
}
