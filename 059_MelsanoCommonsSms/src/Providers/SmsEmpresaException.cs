/*
 * Exception for a SmsEmpresa reply whose situacao is not OK. It keeps the four reply fields and
 * puts all of them in the message text.
 */
using System;

namespace Melsano.Commons.Sms.Providers
{
    class SmsEmpresaException : Exception
    {
        public string Situacao { get; set; }

        public string Codigo { get; set; }

        public string Id { get; set; }

        public string Descricao { get; set; }

        public SmsEmpresaException(string situacao, string codigo, string id, string descricao) :
            base($"SmsEmpresa API error: {codigo} (situacao: {situacao}, id: {id}, descricao: {descricao})")
        {
            Situacao = situacao;
            Codigo = codigo;
            Id = id;
            Descricao = descricao;
        }
    }
}
