/*
 * Carries the list of acceptable file-name patterns as one settings payload for the client app
 * API.
 */
using Melsano.TelreTo.Api.Documents;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Settings
{
    public class AcceptablePatternsSettingsModel
    {
        public List<AcceptableFileNamePattern> Patterns { get; set; }
    }
}
