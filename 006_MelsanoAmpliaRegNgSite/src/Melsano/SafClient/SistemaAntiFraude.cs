// SOAP client of the anti-fraud service (SAF): the service contract, its client and the message types,
// with only the operations and fields the site calls (written from SafClientFactory, the SAF jobs,
// SafService and ModelConverter). The service itself is not here.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace Melsano.SafClient
{
    [ServiceContract(Namespace = "http://saf.iti.gov.br/", ConfigurationName = "Melsano.SafClient.SistemaAntiFraude")]
    public interface SistemaAntiFraude
    {
        [OperationContract(Action = "sincroniza", ReplyAction = "*")]
        Task<TRespostaSincroniza> sincronizaAsync(TComandoSincroniza comando);

        [OperationContract(Action = "restaura", ReplyAction = "*")]
        Task<TRespostaRestaura> restauraAsync(TComandoRestaura comando);

        [OperationContract(Action = "sincronizaOcorrencia", ReplyAction = "*")]
        Task<TRespostaSincronizaOcorrencia> sincronizaOcorrenciaAsync(TComandoSincronizaOcorrencia comando);
    }

    public class SistemaAntiFraudeClient : ClientBase<SistemaAntiFraude>, SistemaAntiFraude
    {
        public enum EndpointConfiguration
        {
            BasicHttpsBinding_SistemaAntiFraude,
        }

        public SistemaAntiFraudeClient(EndpointConfiguration endpointConfiguration, string remoteAddress)
            : base(GetBinding(endpointConfiguration), new EndpointAddress(remoteAddress))
        {
        }

        /// <summary>
        /// HTTPS with a client certificate, which the factory sets on ClientCredentials.
        /// </summary>
        private static Binding GetBinding(EndpointConfiguration endpointConfiguration)
        {
            var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                AllowCookies = true,
            };
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            return binding;
        }

        public Task<TRespostaSincroniza> sincronizaAsync(TComandoSincroniza comando) => Channel.sincronizaAsync(comando);

        public Task<TRespostaRestaura> restauraAsync(TComandoRestaura comando) => Channel.restauraAsync(comando);

        public Task<TRespostaSincronizaOcorrencia> sincronizaOcorrenciaAsync(TComandoSincronizaOcorrencia comando) => Channel.sincronizaOcorrenciaAsync(comando);
    }

    public enum TCodigoResposta
    {
        Sucesso,
        Erro,
        NaoAutorizado,
        NaoEncontrado,
    }

    public enum TTipoOcorrencia
    {
        IndicioDeFraude,
        Fraude,
    }

    public enum TTipoDeCertificado
    {
        A1,
        A3,
    }

    public enum TUf
    {
        AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO,
    }

    public class TComandoSincroniza
    {
        public DateTime aPartirDe { get; set; }
    }

    public class TComandoRestaura
    {
    }

    public class TComandoSincronizaOcorrencia
    {
        public string numeroDaOcorrencia { get; set; }
    }

    public abstract class TResposta
    {
        public TCodigoResposta codigo { get; set; }
        public string mensagem { get; set; }
    }

    public class TRespostaSincroniza : TResposta
    {
        public TAutoridade[] autoridades { get; set; }
        public TTipoDeDocumento[] tiposDeDocumentos { get; set; }
        public TCodinome[] codinomes { get; set; }
        public TTipoDeCaracteristica[] tiposDeCaracteristicas { get; set; }
        public TOpcaoDeCaracteristica[] opcoesDeCaracteristicas { get; set; }
        public TDiligencia[] diligencias { get; set; }
        public TOrgaoEmissor[] orgaosEmissores { get; set; }
        public TNumeroOcorrencia[] ocorrencias { get; set; }
    }

    /// <summary>
    /// The full lists, answered when there is no previous sync to start from.
    /// </summary>
    public class TRespostaRestaura : TRespostaSincroniza
    {
    }

    public class TRespostaSincronizaOcorrencia : TResposta
    {
        public TOcorrencia ocorrencia { get; set; }
    }

    public class TAutoridade
    {
        public int codigo { get; set; }
        public string nome { get; set; }
    }

    public class TTipoDeDocumento
    {
        public int codigo { get; set; }
        public string descricao { get; set; }
    }

    public class TCodinome
    {
        public int codigo { get; set; }
        public string codinome { get; set; }
    }

    public class TDiligencia
    {
        public int codigo { get; set; }
        public string descricao { get; set; }
    }

    public class TOrgaoEmissor
    {
        public int codigo { get; set; }
        public string sigla { get; set; }
        public string nome { get; set; }
    }

    public class TTipoDeCaracteristica
    {
        public int codigo { get; set; }
        public string descricao { get; set; }
    }

    public class TOpcaoDeCaracteristica
    {
        public int codigo { get; set; }
        public string descricao { get; set; }
        /// <summary>Code of the TTipoDeCaracteristica the option belongs to.</summary>
        public int tipo { get; set; }
    }

    public class TNumeroOcorrencia
    {
        public string numero { get; set; }
    }

    public class TOcorrencia
    {
        public TTipoOcorrencia? tipo { get; set; }
        public string numeroCertificado { get; set; }
        public TTipoDeCertificado? tipoDeCertificado { get; set; }
        public string municipio { get; set; }
        public TUf? uf { get; set; }
        public string descricao { get; set; }
        public DateTime? dataDaOcorrencia { get; set; }
        public string nomeInformante { get; set; }
        public string cpfInformante { get; set; }
        public int? validacao { get; set; }
        public int? ar { get; set; }
        public int? ac { get; set; }
        public TPessoa pessoa { get; set; }
        public TAnexo[] anexos { get; set; }
        public TDocumento[] documentos { get; set; }
        public TCodinomeDaOcorrencia codinome { get; set; }
        public TDiligenciaDaOcorrencia[] diligencias { get; set; }
    }

    public class TPessoa
    {
        public string cpf { get; set; }
        public string nome { get; set; }
        public string telefone { get; set; }
        public string email { get; set; }
        public DateTime? dataDeNascimento { get; set; }
        public TEmpresa empresa { get; set; }
        public TCaracteristica[] caracteristicas { get; set; }
    }

    public class TEmpresa
    {
        public string cnpj { get; set; }
        public string sigla { get; set; }
        public string nome { get; set; }
        public string endereco { get; set; }
        public string completo { get; set; }
        public string cep { get; set; }
        public string municipio { get; set; }
        public TUf? uf { get; set; }
        public string telefoneFixo { get; set; }
        public string telefoneCelular { get; set; }
        public string cnae { get; set; }
    }

    public class TCaracteristica
    {
        /// <summary>Code of the TOpcaoDeCaracteristica.</summary>
        public int opcao { get; set; }
    }

    public class TAnexo
    {
        /// <summary>Code of the TTipoDeDocumento.</summary>
        public int tipo { get; set; }
        public string nome { get; set; }
        public string descricao { get; set; }
        public byte[] conteudo { get; set; }
    }

    public class TDocumento
    {
        public int tipo { get; set; }
        public int? orgaoEmissor { get; set; }
        public string livro { get; set; }
        public string folha { get; set; }
        public string primeiroNumero { get; set; }
        public string segundoNumero { get; set; }
        public string outroNumero { get; set; }
        public string outroDescricao { get; set; }
        public TUf? uf { get; set; }
        public string pais { get; set; }
        public DateTime? emissao { get; set; }
        public DateTime? validade { get; set; }
        public int? numeroVia { get; set; }
        public DateTime? primeiraHabilitacao { get; set; }
    }

    public class TCodinomeDaOcorrencia
    {
        public int codinome { get; set; }
    }

    public class TDiligenciaDaOcorrencia
    {
        public int diligencia { get; set; }
        public bool? resultado { get; set; }
    }
}
