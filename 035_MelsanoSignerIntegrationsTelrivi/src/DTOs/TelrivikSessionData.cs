/*
 * Carries a session's state: Cpf and Name, a cancellation flag, URLs for success and error
 * redirects, and the list of documents.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs
{
    public class TelrivikSessionData
    {
        public string Code { get; set; }
        public string Cpf { get; set; }
        public string Name { get; set; }
        public bool IsCancelled { get; set; }
        public string RedirectOnSuccessUrl { get; set; }
        public string RedirectOnErrorUrl { get; set; }
        public List<TelrivikDocumentData> Documents { get; set; }
    }
}
