/*
 * Webhook payload for an expired document with its expiration date, both as a DateTimeOffset and
 * as a string.
 */
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentExpiredModel : DocumentInformationModel
    {
        public DateTimeOffset ExpirationDate { get; set; }

        public string ExpirationDateWithoutTime { get; set; }

        public DocumentExpiredModel() { }
        /// <summary>
        /// Fills only the base fields; both expiration members must be set afterwards.
        /// </summary>
        public DocumentExpiredModel(DocumentInformationModel model) : base(model) { }
    }
}
