/*
 * Holds the result of a person-and-license comparison and does no work of its own. Most fields are
 * nullable bools. Several are followed by a nullable float whose name ends in Similaridade, and
 * Nome and Observacoes are strings. A nested EnderecoResult carries the address part. Every field
 * is nullable or a reference, so a value left unset stays null rather than becoming false or zero,
 * and callers must test for null before reading a flag.
 */
using Melsano.SerproClient.Api;
using System;

namespace Melsano.SerproClient.Api.Result
{
    public class CNHResult
    {
        public string Nome { get; set; }
        /// <summary>
        /// Single? and float? name the same type, System.Single, so these score fields all share
        /// one numeric kind.
        /// </summary>
        public Single? NomeSimilaridade { get; set; }
        public bool? DataNascimento { get; set; }
        public bool? Sexo { get; set; }
        public bool? Nacionalidade { get; set; }
        public bool? NomeMae { get; set; }
        public Single? NomeMaeSimilaridade { get; set; }
        public bool? NomePai { get; set; }
        public float? NomePaiSimilaridade { get; set; }
        public bool? TipoDocumentoOrigen { get; set; }
        public bool? NumeroDocumentoOrigem { get; set; }
        public float? NumeroDocumentoOrigemSimilaridade { get; set; }
        public bool? OrgaoExpedidorDocumentoOrigem { get; set; }
        public bool? UfExpedidorDocumentoOrigem { get; set; }
        public bool? NumeroRegistro { get; set; }
        public bool? Categoria { get; set; }
        public bool? Situacao { get; set; }
        public bool? RegistroNacionalEstrangeiro { get; set; }
        public bool? DataPrimeiraHabilitacao { get; set; }
        public bool? DataUltimaEmissao { get; set; }
        public bool? DataValidade { get; set; }
        public bool? PossuiImpedimento { get; set; }
        public string Observacoes { get; set; }
        public float? ObservacoesSimilaridade { get; set; }
        public EnderecoResult EnderecoResult { get; set; }
    }
}
