/*
 * Settings for the simulator provider: whether it counts as configured, a template table keyed by
 * "name:language", and whether and how often sends fail at random.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Providers
{
    public class WhatsappSimulatorOptions
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Get-only and prefilled with three authenticationcode templates; none of them has a
        /// header format, so rendered headers come out empty.
        /// </summary>
        public Dictionary<string, WhatsappSimulatorTemplate> Templates { get; } = new Dictionary<string, WhatsappSimulatorTemplate>() {
            { "authenticationcode:en", new WhatsappSimulatorTemplate() { BodyFormat = "Use the access code {0} to continue", ButtonUrlFormat = "{0}" } },
            { "authenticationcode:es", new WhatsappSimulatorTemplate() { BodyFormat = "Utilice el código de acceso {0} para continuar", ButtonUrlFormat = "{0}" } },
            { "authenticationcode:pt_BR", new WhatsappSimulatorTemplate() { BodyFormat = "Use o código de acesso {0} para continuar", ButtonUrlFormat = "{0}" } }
        };

        public bool SimulateErrors { get; set; } = false;
        public double ErrorRate { get; set; } = 0.05;
    }

    public class WhatsappSimulatorTemplate
    {
        public string HeaderFormat { get; set; }
        public string BodyFormat { get; set; }
        public string ButtonUrlFormat { get; set; }
    }
}
