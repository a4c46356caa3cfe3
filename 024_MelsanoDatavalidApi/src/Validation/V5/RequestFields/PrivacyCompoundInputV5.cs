using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Objeto para informar informações de consentimentos de acesso a informações em órgãos federais.
    /// </summary>
    public class PrivacyCompoundInputV5
    {
        /// <summary>
        /// Objeto para configurar informações de consentimento do usuário para acesso de dados na senatran como CNH Digital e Nome Social.
        /// </summary>
        public PrivacyRfbInputV5 Rfb { get; set; }
        /// <summary>
        /// Objeto para configurar informações de consentimento do usuário para acesso de dados na senatran como CNH Digital e Nome Social.
        /// </summary>
        public PrivacySenatranInputV5 Senatran { get; set; }
    }
}
