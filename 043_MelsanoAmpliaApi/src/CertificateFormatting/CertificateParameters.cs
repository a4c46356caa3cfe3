using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Base class for individual certificate parameters. Mainly used for document parameters, to determine each document format as parameters can differ.
    /// </summary>
    public abstract class CertificateParameters
    {
        /// <summary>
        /// Shared settings for Encode. Null properties are omitted, and enums are written as names
        /// rather than numbers so Decode can read Format back by name.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = new List<JsonConverter> {
                new StringEnumConverter (),
            },
        };

        /// <summary>
        /// The format of the parameters.
        /// </summary>
        public abstract CertificateFormats Format { get; }

        /// <summary>
        /// Encodes parameters into JSON.
        /// </summary>
        /// <param name="parameters">the parameters.</param>
        /// <returns>the encoded parameters.</returns>
        public static string Encode(CertificateParameters parameters)
        {
            // Serialization runs on the runtime type, so derived properties and the Format name
            // are written, letting DecodeJson choose the right subclass on the way back.
            return JsonConvert.SerializeObject(parameters, Formatting.None, SerializerSettings);
        }

        /// <summary>
        /// Decodes parameters from a JSON string.
        /// </summary>
        /// <param name="json">the encoded parameters.</param>
        /// <returns>the decoded parameters. The exact type will depend on the format.</returns>
        public static CertificateParameters DecodeJson(string json)
        {
            object decoded;
            try
            {
                // Untyped deserialization yields a JObject for a JSON object and a JValue or
                // JArray otherwise; Decode rejects anything that is not a JObject.
                decoded = JsonConvert.DeserializeObject(json);
            }
            catch (Exception ex)
            {
                // Parse errors are wrapped as FormatException, so callers handle one exception
                // type for malformed input.
                throw new FormatException("Invalid template parameters JSON", ex);
            }

            return Decode(decoded);
        }

        /// <summary>
        /// Decodes parameters from an object (which contains the individual certificate parameters). This object is typically deserialized from JSON in the request, but could instead be deserialized from a certificate issuance log.
        /// </summary>
        /// <param name="value">the parameters.</param>
        /// <returns>the decoded parameters. The exact type will depend on the format.</returns>
        public static CertificateParameters Decode(object value)
        {
            // A null value also fails this check and throws FormatException.
            if (!(value is JObject jobject))
            {
                throw new FormatException("Bad parameters (not an object)");
            }

            // Format is matched case-insensitively, so "format" or "FORMAT" also selects the
            // subclass.
            var formatToken = jobject.GetValue(nameof(Format), StringComparison.OrdinalIgnoreCase);
            if (formatToken == null)
            {
                throw new FormatException("Missing \"Format\" field");
            }

            // Enum.TryParse also accepts numeric strings, so "3" maps to whichever member has that
            // value. A non-string token converts to its text form here.
            var formatString = formatToken.Value<string>();
            if (Enum.TryParse(formatString, ignoreCase: true, out CertificateFormats format))
            {
                // Each format needs its own case; a format with no case, such as a template-only
                // one, falls through to NotSupportedException.
                switch (format)
                {
                    case CertificateFormats.PkiBrazil:
                        return jobject.ToObject<PkiBrazilCertificateParameters>();
                    case CertificateFormats.Ssl:
                        return jobject.ToObject<SslCertificateParameters>();
                    case CertificateFormats.Daltalin:
                        return jobject.ToObject<DaltalinCertificateParameters>();
                    case CertificateFormats.DaltalinCA:
                        return jobject.ToObject<DaltalinCACertificateParameters>();
                    case CertificateFormats.Cie:
                        return jobject.ToObject<CieCertificateParameters>();
                    case CertificateFormats.Dalvanex:
                        return jobject.ToObject<DalvanexCertificateParameters>();
                    case CertificateFormats.Custom:
                        return jobject.ToObject<CustomCertificateParameters>();
                    case CertificateFormats.PrivateID:
                        return jobject.ToObject<PrivateIDCertificateParameters>();
                    case CertificateFormats.EcuadorCydetor:
                        return jobject.ToObject<EcuadorCydetorCertificateParameters>();
                    case CertificateFormats.Ixnoto:
                        return jobject.ToObject<IxnotoCertificateParameters>();
                    case CertificateFormats.PkiParaguay:
                        return jobject.ToObject<PkiParaguayCertificateParameters>();
                    case CertificateFormats.BRLaboral:
                        return jobject.ToObject<BRLaboralCertificateParameters>();
                    case CertificateFormats.PkiCaboVerde:
                        return jobject.ToObject<PkiCaboVerdeCertificateParameters>();
                }
            }

            // Reached both for an unparsable name and for a parsed format lacking a case above.
            throw new NotSupportedException("Certificate format not supported: " + formatString);
        }
    }
}
