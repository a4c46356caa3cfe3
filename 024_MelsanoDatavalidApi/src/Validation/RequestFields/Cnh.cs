using Newtonsoft.Json;
using System;

namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Older CNH request. Dates are DateTimeOffset?, so the offset is sent with each value.
    /// NumeroRegistro has 11 digits and is kept as a string so leading zeros survive, e.g.
    /// 01234567890. CodigoSituacao is the enum form of the textual status listed above.
    /// </summary>
    public class Cnh
    {
        /// <summary>
        /// Identificador o(s) tipo(s) de habilitação preenchidos na CNH apresentada pelo cidadão. Valor: A, B, C, D ou E
        /// </summary>
        public string Categoria { get; set; }

        /// <summary>
        /// Possíveis observações contidas na CNH. Ex: A - Muletas, 11- Equipado com duplo comando, etc. O Marco Zero de SENATRAN autaliza as observações conforme a Resolução CONTRAN
        /// </summary>
        public string Observacoes { get; set; }

        /// <summary>
        /// Número do registro que é composto por 11 (onze) dígitos numéricos
        /// </summary>
        public string NumeroRegistro { get; set; }

        /// <summary>
        /// Data da primeira habilitação que começa a ser exibida a partir da lei que criou a CNH.
        /// </summary>
        public DateTimeOffset? DataPrimeiraHabilitacao { get; set; }

        /// <summary>
        /// Data apontada da Carteira de Habilitação que representa o fim da validade das habilitações da CNH do condutor.
        /// </summary>
        public DateTimeOffset? DataValidade { get; set; }

        /// <summary>
        /// Registro no Detran do estado onde foi expedida a Carteira de Habilitação.
        /// </summary>
        public string RegistroNacionalEstrangeiro { get; set; }

        /// <summary>
        /// Data da última emissão da Carteira de Habilitação.
        /// </summary>
        public DateTimeOffset? DataUltimaEmissao { get; set; }

        /// <summary>
        /// Código encontrado na CNH do condutor convertido para representação textual. Ex: Cassada, Regular, Definitivamente Cassada, Extuaviada ou furtada, Cassada Administrativamente, Suspensa, Bloqueada administrativamente por Reciclagem ou 2ª Via, Cassação por Reincidência, Bloqueada por Pontuação ou Multa, Apreendida pela Justiça, Bloqueada por Infração Administrativa ou Penal, Bloqueada por Acidente com Vítima Fatal, Recolhida por Determinação Judicial, Desqualificada para Dirigir, Invalidade da CNH, Indeferida, Suspensa Administrativamente, Expirada, Não confere, Devolvida para Adequação, Em Aberto, Impedida de Ser Habilitada, Não foi Habilitado, Foi Suspenso, Cassada por Processo Penal, Suspensa por Processo Penal, Suspensa por Infração Administrativa, Em Aberto-Processado, Desqualificado para Dirigir, Impedido de Receber
        /// </summary>
        public SituacaoCnh? CodigoSituacao { get; set; }

        /// <summary>
        /// Indica a presença ou não de impedimento administrativo para dirigir e resistrado no sistema Denatran.
        /// </summary>
        public bool? PossuiImpedimento { get; set; }
    }
}
