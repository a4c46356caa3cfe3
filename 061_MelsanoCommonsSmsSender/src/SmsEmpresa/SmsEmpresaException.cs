using System;

namespace Melsano.Commons.SmsSender.SmsEmpresa;

/// <summary>
/// Error raised for a failure reported by the SmsEmpresa service, keeping the four fields it
/// returned so callers can branch on Codigo instead of parsing the message.
/// </summary>
public class SmsEmpresaException : Exception
{
    /// <summary>
    /// Campo que informa sobre a situação do resultado da requisição. 
    /// </summary>
    public string Situacao { get; }

    /// <summary>
    /// Possibilita a identificação do erro ocorrido são elas: 
    /// DU01 - Chave Inválida.
    /// DU02 - Mensagem Vazia ou Texto excedido 150 caracteres – A mensagem foi truncada em 150 caracteres e enviada. 
    /// DU03 - Mensagem em Branco. 
    /// DU04 - Erro Interno na plataforma. Contatar suporte e tentar novamente. 
    /// DU05 - Número Inválido ou Fora do padrão permitido. 
    /// DU06 - Erro ao enviar mensagem contatar o suporte. 
    /// </summary>
    public string Codigo { get; }

    /// <summary>
    /// Campo que retorna a identificação da mensagem na plataforma. 
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Campo que descreve o erro localizado na plataforma. 
    /// </summary>
    public string Descricao { get; }

    /// <summary>
    /// Internal so only this library builds it; the message embeds all four values, so null fields
    /// appear as empty text rather than failing.
    /// </summary>
    internal SmsEmpresaException(string situacao, string codigo, string id, string descricao) : base($"SmsEmpresa API error: {codigo} (situacao: {situacao}, id: {id}, descricao: {descricao})")
    {
        Situacao = situacao;
        Codigo = codigo;
        Id = id;
        Descricao = descricao;
    }
}
