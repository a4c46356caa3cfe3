namespace Melsano.Signer.Api.Webhooks
{
    /// <summary>
    /// Webhook envelope. Type tells the receiver which payload model Data holds, since Data is
    /// typed as object.
    /// </summary>
    public class WebhookModel
    {
        /// <summary>
        /// Identifica o tipo do webhook
        /// </summary>
        public WebhookTypes Type { get; set; }

        /// <summary>
        /// Dados do webhook disparado
        /// </summary>
        public object Data { get; set; }

    }
}
