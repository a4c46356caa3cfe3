using Melsano.Amplia.Api;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.KeyStores.Kryptus;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Base key store parameters
    /// </summary>
    public abstract class KeyStoreParameters
    {
        /// <summary>
        /// The type of key store
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public abstract KeyStoreTypes Type { get; }

        /// <summary>
        /// The settings are shared and only read by every Encode call.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            // don't include null properties on serialization
            NullValueHandling = NullValueHandling.Ignore
        };


        /// <summary>
        /// Gets this key parameters as a JSON string.
        /// </summary>
        /// <returns>The key parameters as JSON string</returns>
        public string Encode()
        {
            return JsonConvert.SerializeObject(this, Formatting.None, SerializerSettings);
        }


        /// <summary>
        /// Decodes a JSON string as key store parameters.
        /// </summary>
        /// <param name="json">The JSON string</param>
        /// <returns>The key store parameters decoded</returns>
        public static KeyStoreParameters DecodeJson(string json)
        {
            object value;

            try
            {
                value = JsonConvert.DeserializeObject(json)!;
            }
            catch (Exception ex)
            {
                // Parse errors are rewrapped so that callers see a single exception type for bad
                // input.
                throw new FormatException("Invalid key store parameters JSON", ex);
            }

            return Decode(value);
        }


        /// <summary>
        /// Decodes the delivered value as key store parameters.
        /// </summary>
        /// <param name="value">Value to be decoded</param>
        /// <returns>The key store parameters decoded</returns>
        public static KeyStoreParameters? Decode(object value)
        {
            // Only a JSON object is accepted. Arrays, scalars and a null from an empty or "null"
            // string are rejected.
            if (value is not JObject jObject)
            {
                throw new FormatException("Bad parameters (not an object)");
            }

            // get parameters type
            var typeProp = jObject.GetValue("Type", StringComparison.OrdinalIgnoreCase);

            if (typeProp == null)
            {
                throw new FormatException("Missing \"type\" field");
            }

            // A JSON null type value gives null here, and the lookup below then rejects it.
            var typeStr = typeProp.Value<string>();

            // get corresponding type
            var realType = GetKeyStoreParameterType(typeStr!);

            // convert to real type
            return jObject.ToObject(realType) as KeyStoreParameters;
        }


        /// <summary>
        /// Gets the .NET type corresponding to the key store type name
        /// </summary>
        /// <param name="typeStr">Key store type name</param>
        /// <returns>The .NET type correponding to the key store type name</returns>
        public static Type GetKeyStoreParameterType(string typeStr)
        {
            // Parsing is case-insensitive and also accepts numeric strings of defined enum values.
            if (Enum.TryParse<KeyStoreTypes>(typeStr, ignoreCase: true, out var ksType))
            {
                switch (ksType)
                {
                    // Azure Key Vault
                    case KeyStoreTypes.Azure:
                        return typeof(AzureKeyParameters);

                    // CAPI
                    case KeyStoreTypes.Capi:
                        return typeof(CapiKeyParameters);

                    // CNG
                    case KeyStoreTypes.Cng:
                        return typeof(CngKeyParameters);

                    // PKCS #11
                    case KeyStoreTypes.Pkcs11:
                        return typeof(Pkcs11KeyParameters);

                    // NATIVE
                    case KeyStoreTypes.Native:
                        return typeof(NativeKeyParameters);

                    // DATABASE
                    case KeyStoreTypes.Database:
                        return typeof(DatabaseKeyParameters);

                    // DINAMO
                    case KeyStoreTypes.Dinamo:
                        return typeof(DinamoKeyParameters);

                    // GOOGLE KMS
                    case KeyStoreTypes.GoogleKms:
                        return typeof(GoogleKmsKeyParameters);

                    // AMAZON KMS
                    case KeyStoreTypes.AmazonKms:
                        return typeof(AmazonKmsKeyParameters);

                    // KRYPTUS
                    case KeyStoreTypes.Kryptus:
                        return typeof(KryptusKeyParameters);
                }

            }

            // Reached both for unparsable names and for enum values that have no case above.
            throw new FormatException("Bad type: " + typeStr);
        }

    }
}
