using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Extra RFB fields to compare. Every member is nullable, so each can be left unset.
    /// </summary>
    public class RfbValidationV5
    {
        /// <summary>
        /// Nome Social.
        /// </summary>
        public string NomeSocial { get; set; }
        /// <summary>
        /// Situação Cadastral do CPF (REGULAR (O), SUSPENSA (S), TITULAR_FALECIDO (F), PENDENTE_REGULARIZAÇÃO (P) ou CANCELADA_MULTIPLICIDADE (0) ORIGEM: IN RFB 1864).
        /// </summary>
        public SituacaoCpfV5? SituacaoCpf { get; set; }
        /// <summary>
        /// Data de Inscrição do CPF
        /// </summary>
        public DateTime? DataInscricaoCpf { get; set; }
    }
}
