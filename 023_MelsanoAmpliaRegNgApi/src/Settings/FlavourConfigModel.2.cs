using Melsano.AmpliaRegNg.Api.Configuration;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Settings
{
    /// <summary>
    /// Configurações do ambiente.
    /// </summary>
    public class FlavourConfigModel
    {
        /// <summary>
        /// Rótulos dos campos do usuário.
        /// </summary>
        public Labels Labels { get; set; }

        /// <summary>
        /// Registration agent statuses available under this flavour.
        /// </summary>
        public List<RegistrationAgentStatus> RegistrationAgentStatus { get; set; }

        /// <summary>
        /// States listed for address selection.
        /// </summary>
        public System.Collections.Generic.List<Melsano.AmpliaRegNg.Api.Addresses.StateModel> States { get; set; }
    }
}
