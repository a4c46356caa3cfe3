using System;

namespace Melsano.Signer.Api.Webhooks
{
    /// <summary>
    /// Webhook payload for an expired document, carrying the expiry both as a full date and as text
    /// without the time.
    /// </summary>
    public class DocumentExpiredModel : DocumentInformationModel
    {

        /// <summary>
        /// Data de expiração do documento
        /// </summary>
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// Data de expiração do documento sem hora
        /// </summary>
        public string ExpirationDateWithoutTime { get; set; }

        public DocumentExpiredModel()
        {
        }

        /// <summary>
        /// Copies the shared fields; both expiry values must be set afterwards, and ExpirationDate
        /// stays default until then.
        /// </summary>
        public DocumentExpiredModel(DocumentInformationModel model) : base(model)
        {
        }

    }
}
