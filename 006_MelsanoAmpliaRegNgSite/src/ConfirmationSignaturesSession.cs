/*
 * Session data extending ApiSession with an order number, two transfer-data ids and a flag.
 * Newtonsoft.Json rebuilds it from JSON.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    public class ConfirmationSignaturesSession : ApiSession
    {
        public string OrderNumber { get; set; }
        public Guid DossierTransferDataId { get; set; }
        public Guid AgreementTransferDataId { get; set; }
        public bool DossierRegerated { get; set; }

        /// <summary>
        /// The JSON literal null yields a null result.
        /// </summary>
        public static ConfirmationSignaturesSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<ConfirmationSignaturesSession>(serialized);
        }
    }
}
