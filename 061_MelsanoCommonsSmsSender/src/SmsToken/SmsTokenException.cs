/*
 * Exception for a SmsToken reply whose situation is not OK; it keeps each reply field as a
 * property and folds all of them into Message.
 */
using System;

namespace Melsano.Commons.SmsSender.SmsToken
{
    public class SmsTokenException : Exception
    {
        public string Situacao { get; }
        public int? Code { get; }
        public string Id { get; }
        public string Descricao { get; }

        /// <summary>
        /// The code goes first in the message, e.g. "SmsToken API error: 12 (situacao: ERRO, id: x,
        /// descricao: y)"; a null code leaves a blank there.
        /// </summary>
        internal SmsTokenException(string situacao, int? code, string id, string descricao)
            : base($"SmsToken API error: {code} (situacao: {situacao}, id: {id}, descricao: {descricao})")
        {
            Situacao = situacao;
            Code = code;
            Id = id;
            Descricao = descricao;
        }
    }
}
