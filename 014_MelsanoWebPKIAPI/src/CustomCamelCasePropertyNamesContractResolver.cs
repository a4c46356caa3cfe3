using Newtonsoft.Json.Serialization;

namespace Melsano.WebPKI.API
{

    /// <summary>
    /// This resolver will convert Dictionary keys to camel case. The default behaviour 
    /// is to leave dictionary keys with the same case as they have on the source code.
    /// </summary>
    public class CustomCamelCasePropertyNamesContractResolver : CamelCasePropertyNamesContractResolver
    {
        /// <summary>
        /// Base behaviour would camel-case string dictionary keys. Returning the key unchanged
        /// keeps keys as written, while property names are still camel-cased.
        /// </summary>
        protected override JsonDictionaryContract CreateDictionaryContract(System.Type objectType)
        {
            JsonDictionaryContract contract = base.CreateDictionaryContract(objectType);

            if (contract.DictionaryKeyType == typeof(string))
                contract.DictionaryKeyResolver = (propertyName) => { return propertyName; };
            
            return contract;
        }
    }
}
