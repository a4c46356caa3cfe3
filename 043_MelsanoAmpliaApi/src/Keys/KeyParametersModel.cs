/*
 * Pairs a required key store name with store parameters typed as plain object, so no shape is
 * checked here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    public class KeyParametersModel
    {
        [Required]
        public string KeyStore { get; set; }
        public object KeyStoreParameters { get; set; }
    }
}
