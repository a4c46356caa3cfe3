using System;

namespace Melsano.Signer.Api
{

    /// <summary>
    /// Webhook settings as sent by a client, with a flag to switch notifications on.
    /// </summary>
    public class WebhookSettingsRequest : WebhookSettingsData
    {


        /// <summary>
        /// Indica se deseja que as notificações sejam ativadas nos cadastros do MelsanoSign na organização selecionada na data em que a chamada é realizada
        /// </summary>
        public bool Enabled { get; set; }

    }


    /// <summary>
    /// Stored webhook settings, identified by Id.
    /// </summary>
    public class WebhookSettingsModel : WebhookSettingsData
    {

        public Guid Id { get; set; }

    }

    /// <summary>
    /// Shared webhook fields: how calls are authenticated, where they are sent and the token used.
    /// </summary>
    public class WebhookSettingsData
    {

        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public string Token { get; set; }


    }


}
