using System.Collections.Generic;

namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Disponivel is a plain bool, so a missing value reads as false.
    /// </summary>
    public class BiometriaDigital
    {
        /// <summary>
        /// Disponibilidade da biometria
        /// </summary>
        public bool Disponivel { get; set; }
        /// <summary>
        /// Relação de digitais
        /// </summary>
        public List<Digital> Digitais { get; set; }
    }

    /// <summary>
    /// Similaridade is not nullable here, so an absent score deserializes as 0 rather than null.
    /// </summary>
    public class Digital
    {
        /// <summary>
        /// Posição no dedão
        /// </summary>
        public Posicao Posicao { get; set; }
        /// <summary>
        /// Probabilidade
        /// </summary>
        public Probabilidade Probabilidade { get; set; }
        /// <summary>
        /// Similaridade
        /// </summary>
        public float Similaridade { get; set; }
    }
}
