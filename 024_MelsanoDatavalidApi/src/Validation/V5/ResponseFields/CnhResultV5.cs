namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// CNH result from the V5 service. Fields with an exact answer come as true/false flags. Names,
    /// the origin document number and the observations come as similarities from 0 to 1. Null means
    /// the item was not requested. On newer CNH models that carry no origin document number,
    /// NumeroDocumentoOrigemSimilaridade is set to 1, so a 1 there does not prove the numbers were
    /// compared. Name similarities are computed after accents are removed when the name sent
    /// differs from the decoded original. Sexo and Nacionalidade are flags, not the values
    /// themselves.
    /// </summary>
    public class CnhResultV5
    {
        /// <summary>
        /// Nome: aceita acentuação e caracteres especiais. Realiza a remoção dos acentos, quando o nome enviado por NÃO corresponder ao nome original da CNH quando em formato decodificado.
        /// Porém, é enviado por padrão no formato original, quando o nome enviado corresponder ao formato decodificado da CNH.
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        /// <summary>
        /// Data de nascimento (no formato DD/MM/AAAA): true se data de nascimento foi validada; false se a data de nascimento não foi validada; null se a validação não foi solicitada.
        /// </summary>
        public bool? DataNascimento { get; set; }
        /// <summary>
        /// Quando verdadeira, informa que o sexo informado na requisição entra em conformidade com o apontado pelo Registro de CNH, tendo como e-feito da movimentação do sistema a ativação do objeto cadastral. Valores possíveis: “M” (masculino) e “F” (feminino)
        /// </summary>
        public bool? Sexo { get; set; }
        /// <summary>
        /// Nacionalidade: true se nacionalidade foi validada; false se a nacionalidade não foi validada; null se a validação não foi solicitada.P.ex.: brasileira; brasileira naturalizada; brasileira nascida no exterior; estrangeira.
        /// </summary>
        public bool? Nacionalidade { get; set; }
        /// <summary>
        /// Nome da Mãe: aceita acentuação e caracteres especiais. Realiza a remoção dos acentos, quando o nome da Mãe enviado por NÃO corresponder ao nome original da CNH quando em formato decodificado.
        /// </summary>
        public float? NomeMaeSimilaridade { get; set; }
        /// <summary>
        /// Nome do Pai: aceita acentuação e caracteres especiais. Realiza a remoção dos acentos, quando o nome do Pai enviado por NÃO corresponder ao nome original da CNH quando em formato decodificado.
        /// </summary>
        public float? NomePaiSimilaridade { get; set; }
        /// <summary>
        /// (true) Doc. de identidade de origem corresponde ao apontado no resultado consultado. (false) Doc. de identidade de origem não corresponde com o apontado como no resultado consultado.
        /// </summary>
        public bool? TipoDocumentoOrigem { get; set; }
        /// <summary>
        /// (similaridade) Número do documento de origem apontado na CNH. 99999999999 é a representação utilizada pelo MÉRITO para indicar a ausência de número do documento de origem. O novo modelo de CNH não possui o número de Doc. de identidade de origem, sendo assim, será considerada a expressão "numeroDocumentoOrigemSimilaridade" = 1 para CNH nos novos modelos que não possuem essa informação.
        /// </summary>
        public float? NumeroDocumentoOrigemSimilaridade { get; set; }
        /// <summary>
        /// (true) Órgão expedidor RG de origem corresponde ao apontado no resultado consultado. (false) Órgão expedidor RG de origem NÃO corresponde como apontado no resultado consultado.
        /// </summary>
        public bool? OrgaoExpedidorDocumentoOrigem { get; set; }
        /// <summary>
        /// (true) UF expedidora do documento origem corresponde ao apontado no resultado consultado. (false) UF expedidora do documento origem NÃO corresponde com o apontado no resultado consultado.
        /// </summary>
        public bool? UfExpedidorDocumentoOrigem { get; set; }
        /// <summary>
        /// (true) NÚMERO DE REGISTRO corresponde com o apontado na CNH resultante. (false) NÚMERO DE REGISTRO não corresponde.
        /// </summary>
        public bool? NumeroRegistro { get; set; }
        /// <summary>
        /// (true) CATEGORIA corresponde com a apontada na CNH resultante. (false) CATEGORIA NÃO corresponde com a apontada na CNH resultante.
        /// </summary>
        public bool? Categoria { get; set; }
        /// <summary>
        /// (true) SITUAÇÃO corresponde com a apontada na CNH resultante. (false) SITUAÇÃO NÃO corresponde com a apontada na CNH resultante.
        /// </summary>
        public bool? Situacao { get; set; }
        /// <summary>
        /// (true) REGISTRO NACIONAL ESTRANGEIRO corresponde com a apontada na CNH resultante. (false) REGISTRO NACIONAL ESTRANGEIRO NÃO corresponde com a apontada na CNH resultante.
        /// </summary>
        public bool? RegistroNacionalEstrangeiro { get; set; }
        /// <summary>
        /// (true) DATA PRIMEIRA HABILITAÇÃO corresponde com a apontada na CNH resultante. (false) SITUAÇÃO NÃO corresponde com a apontada na CNH resultante.
        /// </summary>
        public bool? DataPrimeiraHabilitacao { get; set; }
        /// <summary>
        /// (true) DATA ÚLTIMA EMISSÃO corresponde com a apontada na CNH resultante. (false) DATA ÚLTIMA EMISSÃO NÃO corresponde com a apontada na CNH resultante
        /// </summary>
        public bool? DataUltimaEmissao { get; set; }
        /// <summary>
        /// (true) DATA VALIDADE corresponde com a apontada na CNH resultante. (false) DATA VALIDADE NÃO corresponde com a apontada na CNH resultante.
        /// </summary>
        public bool? DataValidade { get; set; }
        /// <summary>
        /// (true) "POSSUI IMPEDIMENTO corresponde com a apontada na CNH resultante. (false) POSSUI IMPEDIMENTO NÃO corresponde com a apontada na CNH resultante.  
        /// </summary>
        public bool? PossuiImpedimento { get; set; }
        /// <summary>
        /// Valor do campo observações da CNH. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public float? ObservacoesSimilaridade { get; set; }
        /// <summary>
        /// Address part of the CNH result. It stays null unless address fields were sent, and each
        /// of its members follows the same null rule.
        /// </summary>
        public EnderecoResultV5 Endereco { get; set; }
    }
}
