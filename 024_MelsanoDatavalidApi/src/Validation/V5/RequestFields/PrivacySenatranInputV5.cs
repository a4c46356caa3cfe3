namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Configuração para acesso de dados no serviço federal da Senatran do consentimento de acesso para CNH digital.
    /// </summary>
    public class PrivacySenatranInputV5
    {
        /// <summary>
        /// Token gerado pelo aplicativo com informações de consentimento de acesso para quando o usuário ingressa a CNH Digital.
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// CNPJ do Anuente para quem o consentimento foi realizado.
        /// </summary>
        public string CnpjAnuente { get; set; }
    }
}
