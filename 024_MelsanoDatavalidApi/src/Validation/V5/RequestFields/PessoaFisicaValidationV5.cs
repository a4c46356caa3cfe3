using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Conjunto de campos a serem cotejados na consulta.
    /// </summary>
    public class PessoaFisicaValidationV5
    {
        /// <summary>
        /// Nome da Pessoa
        /// </summary>
        public string Nome { get; set; }
        /// <summary>
        /// Data de nascimento do Usuário
        /// </summary>
        public DateTime? DataNascimento { get; set; }
        /// <summary>
        /// Sexo utilizado na CNH abrangendo algumas movimentações como por exemplo Transexualidade e estrangeiros morando no Brasil. Valores possíveis (M) = Masculino ou (F) Feminino
        /// </summary>
        public SexoV5? Sexo { get; set; }
        /// <summary>
        /// Nacionalidade:
        /// Valores possíveis:
        /// 1 - Brasileiro
        /// 2 - Brasileiro Naturalizado
        /// 3 - Estrangeiro
        /// 4 - Brasileiro Nascido no Exterior
        /// </summary>
        public NacionalidadeV5? Nacionalidade { get; set; }
        /// <summary>
        /// Nome da Mãe
        /// </summary>
        public string NomeMae { get; set; }
        /// <summary>
        /// Nome da Pai
        /// </summary>
        public string NomePai { get; set; }
        /// <summary>
        /// Tipo de documento de origem. 
        /// 1 - Identidade Pública
        /// 3 ou 37 - Carteira de Trabalho
        /// 27 - CIN
        /// 31 - RG 
        /// 35 - RANE
        /// 36 - RNE
        /// 40 - CPF
        /// 42 - DNI Paraguai
        /// 50 - Passaporte
        /// </summary>
        public TipoDocumentoOrigemV5? TipoDocumentoOrigem { get; set; }
        /// <summary>
        /// Número do documento de origem
        /// </summary>
        public string NumeroDocumentoOrigem { get; set; }
        /// <summary>
        /// Órgão expedidor: SESP, DP, DETRAN, SSP, IFP, IIRGD, IML, DIC, DGPC, DPF, IGP, IPF, DPC e CRM 
        /// </summary>
        public string OrgaoExpedidorDocumentoOrigem { get; set; }
        /// <summary>
        /// "Sigla da UF de emissão da CNH. Preencher com EX caso seja estrangeiro. AC	AP	AS	BA	CE	DF	ES	GO	MA	MG	MS	MT	PA	PB	PE	PI	PR	RJ	RN	RO	RR	RS	SC	SE	SP	TO	EX"
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Uf? UfExpedidorDocumentoOrigem { get; set; }
        /// <summary>
        /// Endereço da CNH.
        /// </summary>
        public EnderecoValidationV5 Endereco { get; set; }
        /// <summary>
        /// Objeto para configuração dos campos nome social, situação cadastral de CPF e data de inscrição de CPF.
        /// </summary>
        public RfbValidationV5 Rfb { get; set; }
        /// <summary>
        /// Dados completos da CNH.
        /// </summary>
        public CnhCompletaValidationV5 Cnh { get; set; }
        /// <summary>
        /// Objeto para validação de vivacidade de face e similaridade com face de referência retornado da biometria.
        /// </summary>
        public BiometryFaceLivenessValidationV5 BiometriaFacial { get; set; }
        /// <summary>
        /// Objeto para validação de vivacidade de face e similaridade com face de referência retornado da biometria.
        /// </summary>
        public BiometryFaceReferenceValidationV5 BiometriaFacialDeReferencia { get; set; }
        /// <summary>
        /// Lista de digitais biométricas para validação.
        /// </summary>
        public List<BiometryDigitalValidationV5> BiometriaDigital { get; set; }
        /// <summary>
        /// Objeto para validar informações do QR Code do condutor.
        /// </summary>
        [JsonProperty("qrcode")]
        public QrCodeValidationV5 QrCode { get; set; }
    }
}
