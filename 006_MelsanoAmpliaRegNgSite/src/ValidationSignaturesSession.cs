using Melsano.AmpliaRegNg.Site.Classes;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    /// <summary>
    /// State of the validation signatures step: the dossier (always) and the agreement (optional)
    /// sent to be signed.
    /// </summary>
    public class ValidationSignaturesSession : ApiSession
    {
        public string OrderNumber { get; set; }
        public Guid? AgreementTransferDataId { get; set; }
        public Guid DossierTransferDataId { get; set; }

        public static ValidationSignaturesSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<ValidationSignaturesSession>(serialized);
        }
    }
}
