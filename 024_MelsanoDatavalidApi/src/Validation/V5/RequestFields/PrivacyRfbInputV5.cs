using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Objeto para configurar informações de consentimento do usuário para quando ele ingressou seus dados de CNH e Nome Social junto a Receita Federal.
    /// </summary>
    public class PrivacyRfbInputV5
    {
        /// <summary>
        /// Identificador do modelo de Termos de Uso utilizado para coletar o consentimento do cidadão, sendo este disponibilizado aos usuários pelo aplicativo.
        /// </summary>
        public string IdTemplate { get; set; }
        /// <summary>
        /// Data/hora no momento da aceitação do Termo de Uso, considerando timezone UTC-3
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTimeOffset? DataHoraColetaConsentimento { get; set; }
        /// <summary>
        /// Tipo da coleta do consentimento: FORMULARIO_IMPRESSO, FORMULARIO_WEB_INTERNET, FORMULARIO_WEB_INTRANET, APLICATIVO_WEB, MANIFESTACAO_AUDIO_VIDEO
        /// </summary>
        public MeioColetaConsentimentoV5? MeioColetaConsentimento { get; set; }
    }
}
