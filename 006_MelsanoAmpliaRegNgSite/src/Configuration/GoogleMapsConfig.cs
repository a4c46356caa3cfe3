/*
 * Holds an optional map API key, which is null when not configured.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class GoogleMapsConfig
    {
        public string? ApiKey { get; set; }
    }
}
