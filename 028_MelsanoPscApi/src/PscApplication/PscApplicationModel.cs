/*
 * Full application view adding client id, comments, redirect URIs as strings, email and the public
 * flag to the summary.
 */
using System.Collections.Generic;

namespace Melsano.Psc.Api.PscApplication
{
    public class PscApplicationModel : PscApplicationSummary
    {
        public string ClientId { get; set; }

        public string Comments { get; set; }

        public List<string> RedirectUris { get; set; }

        public string Email { get; set; }

        public bool IsPublic { get; set; }
    }
}
