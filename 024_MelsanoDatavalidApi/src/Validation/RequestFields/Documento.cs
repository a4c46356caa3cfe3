namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Origin document. Tipo is sent as a TipoDocumento value. Code 37 has no member of its own and
    /// shares CarteiraDeTrabalho (3).
    /// </summary>
    public class Documento
    {
        /// <summary>
        /// Valor: 1 - Identidade Pública <br />
        ///        3 - Ident. Profissional <br />
        ///        31 - Regist. Geral <br />
        ///        35 - RANE <br />
        ///        37 - Carteira de Trab. <br />
        ///        36 - RNE <br />
        ///        50 - Passaporte<br />
        /// </summary>
        public TipoDocumento? Tipo { get; set; }
        /// <summary>
        /// Número do documento
        /// </summary>
        public string Numero { get; set; }
        /// <summary>
        /// Órgão emissor do documento
        /// </summary>
        public string OrgaoExpedidor { get; set; }
        /// <summary>
        /// Valor: AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, EX, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO
        /// </summary>
        public Uf? UfExpedidor { get; set; }
    }
}
