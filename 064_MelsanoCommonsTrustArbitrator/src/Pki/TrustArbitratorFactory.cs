/*
 * Reads and writes trust arbitrator documents and turns them into PKI SDK arbitrators. Create
 * parses a document through read and puts everything inside a LinkedTrustArbitrator: one
 * arbitrator per standard PKI, plus, when any certificates are listed, one for the trusted roots
 * and intermediate CAs. Decode returns the document's standard PKIs and roots, and Serialize
 * writes them back as a V1 document. The byte and stream overloads only turn their input into a
 * string first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Melsano.Pki;

namespace Melsano.Commons.TrustArbitrator.Pki
{
    /// <summary>
    /// Reads and writes the JSON trust arbitrator documents (TrustArbitratorModelV1/V2: standard
    /// PKIs plus trusted roots and intermediate CAs in Base64) and builds the arbitrators they
    /// describe.
    /// </summary>
    public static class TrustArbitratorFactory
    {
        /// <summary>
        /// Used for both reading and writing. Property names match in any case, enums are written
        /// as names, and enums are read from names; this converter also accepts integers.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>
        /// Maps each standard PKI to the SDK's built-in arbitrator; System uses the Windows
        /// arbitrator.
        /// </summary>
        public static ITrustArbitrator Create(JsonStandardPkis standardPki)
        {
            switch (standardPki)
            {
                case JsonStandardPkis.Brazil:
                    return TrustArbitrators.PkiBrazil;
                case JsonStandardPkis.Italy:
                    return TrustArbitrators.PkiItaly;
                case JsonStandardPkis.System:
                    return TrustArbitrators.Windows;
                default:
                    // Any other value ends here, including an undefined number read from the JSON.
                    throw new NotSupportedException($"The PKI SDK has no trust arbitrator for the standard PKI {standardPki}");
            }
        }

        public static ITrustArbitrator Create(string json)
        {
            var model = read(json);
            var arbitrator = new LinkedTrustArbitrator();
            // Missing lists count as empty, so a document with none of them yields an empty linked
            // arbitrator. A PKI listed twice is added twice.
            foreach (var standardPki in model.StandardPkis ?? new List<JsonStandardPkis>())
            {
                arbitrator.Add(Create(standardPki));
            }
            // Each entry must be the Base64 of an encoded certificate. Bad Base64 throws a
            // FormatException from Convert before anything is returned.
            var roots = (model.TrustedRoots ?? new List<string>()).Select(c => PKCertificate.Decode(Convert.FromBase64String(c))).ToList();
            var intermediates = (model.IntermediateCAs ?? new List<string>()).Select(c => PKCertificate.Decode(Convert.FromBase64String(c))).ToList();
            // The certificate arbitrator is added after the standard PKIs, and only when there is
            // at least one certificate.
            if (roots.Any() || intermediates.Any())
            {
                arbitrator.Add(new TrustedRootsAndIntermediateCAs(roots, intermediates));
            }
            return arbitrator;
        }

        /// <summary>
        /// The bytes are decoded as UTF-8.
        /// </summary>
        public static ITrustArbitrator Create(byte[] json) => Create(Encoding.UTF8.GetString(json));

        /// <summary>
        /// The stream is read from its current position to its end.
        /// </summary>
        public static ITrustArbitrator Create(Stream json) => Create(new StreamReader(json).ReadToEnd());

        /// <summary>
        /// The standard PKIs and the trusted roots (Base64) of a document.
        /// </summary>
        public static (List<JsonStandardPkis>, List<string>) Decode(string json)
        {
            var model = read(json);
            // IntermediateCAs are not returned, so a Decode followed by Serialize drops them.
            return (model.StandardPkis ?? new List<JsonStandardPkis>(), model.TrustedRoots ?? new List<string>());
        }

        public static (List<JsonStandardPkis>, List<string>) Decode(byte[] json) => Decode(Encoding.UTF8.GetString(json));

        public static (List<JsonStandardPkis>, List<string>) Decode(Stream json) => Decode(new StreamReader(json).ReadToEnd());

        /// <summary>
        /// Null arguments are written as empty lists.
        /// </summary>
        public static string Serialize(IEnumerable<JsonStandardPkis> standardPkis, List<string> trustedRoots)
        {
            var model = new TrustArbitratorModelV1
            {
                StandardPkis = standardPkis?.ToList() ?? new List<JsonStandardPkis>(),
                TrustedRoots = trustedRoots ?? new List<string>(),
            };
            return JsonSerializer.Serialize(model, jsonOptions);
        }

        /// <summary>
        /// Reads either version: a V1 document simply has no intermediate CAs.
        /// </summary>
        private static TrustArbitratorModelV2 read(string json)
        {
            // The JSON text "null" deserializes to null and is turned into a FormatException here;
            // malformed JSON throws from the serializer itself.
            var model = JsonSerializer.Deserialize<TrustArbitratorModelV2>(json, jsonOptions);
            if (model == null)
            {
                throw new FormatException("The trust arbitrator document is empty");
            }
            return model;
        }
    }
}
