using Melsano.Datavalid.Api.Validation.V5.RequestFields;

namespace Melsano.Datavalid.Api.Validation.V5
{
    /// <summary>
    /// Top-level V5 body: the consent data, the CPF in XXX.XXX.XXX-XX form, and the fields to
    /// compare.
    /// </summary>
    public class ValidationRequestV5
    {
        /// <summary>
        /// Objeto exigido para o usuário informar os consentimentos relativos à obtenção de dados junto a órgãos federais.
        /// </summary>
        public PrivacyCompoundInputV5 Privacidade { get; set; }

        /// <summary>
        /// CPF a ser validado.
        /// Formato: XXX.XXX.XXX-XX.
        /// </summary>
        /// <example>012.034.056-78</example>
        public string Cpf { get; set; }

        /// <summary>
        /// Dados a serem validados pelo serviço.
        /// </summary>
        public PessoaFisicaValidationV5 Validacao { get; set; }
    }
}
