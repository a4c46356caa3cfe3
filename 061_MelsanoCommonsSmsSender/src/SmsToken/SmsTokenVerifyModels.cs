/*
 * JSON shapes for the SmsToken verify call: the request body, serialized in camelCase, and the
 * reply that SendTokenAsync reads.
 */
namespace Melsano.Commons.SmsSender.SmsToken
{
    internal class SmsTokenVerifyRequest
    {
        public string Key { get; set; }
        public string Number { get; set; }
        public string Template { get; set; }
        /// <summary>
        /// Nullable, so with the provider's null-ignoring settings a missing code leaves the
        /// property out of the JSON.
        /// </summary>
        public int? Code { get; set; }
    }

    internal class SmsTokenVerifyReponse
    {
        public string Situacao { get; set; }
        public int? Code { get; set; }
        public string Id { get; set; }
        public string Descricao { get; set; }
        public string Mensagem { get; set; }
    }
}
