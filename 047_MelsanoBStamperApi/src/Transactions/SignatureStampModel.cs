/*
 * Describes a detailed signature stamp transaction. It already derives from
 * TransactionDetailedModel, so C# single inheritance rules out also deriving from
 * SignatureStampInput. Its four signature properties are therefore declared again here, with the
 * same "sigHash" JSON name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Transactions
{
    public class SignatureStampModel : TransactionDetailedModel
    {
        [JsonProperty(PropertyName = "sigHash")]
        public HashModel? SignatureHash { get; set; }
        public IEnumerable<CrlModel>? Crls { get; set; }
        public IEnumerable<OcspModel>? Ocsps { get; set; }
        public IEnumerable<CertificateModel>? Certificates { get; set; }
    }
}
