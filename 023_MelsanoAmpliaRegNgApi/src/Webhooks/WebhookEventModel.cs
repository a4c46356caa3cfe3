using Melsano.AmpliaRegNg.Api.Orders;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Webhooks
{
    /// <summary>
    /// Envelope for a webhook event; which payload field is filled depends on Type.
    /// </summary>
    public class WebhookEventModel
    {
        /// <summary>
        /// Event type
        /// </summary>
        public WebhookEventTypes Type { get; set; }

        /// <summary>
        /// Available when Type is OrderStatusTransition
        /// </summary>
        public OrderStatusTransitionModel OrderStatusTransitionModel { get; set; }

        /// <summary>
        /// Available when Type is OrderVideoIdentificationCompleted
        /// </summary>
        public VideoIdentificationCompletedModel VideoIdentificationCompletedModel { get; set; }

        /// <summary>
        /// Available when Type is OrderPreValidationCompleted
        /// </summary>
        public PreValidationCompletedModel PreValidationCompletedModel { get; set; }

        /// <summary>
        /// Available when Type is OrderVideoConferenceAllowed
        /// </summary>
        public VideoConferenceAllowedModel VideoConferenceAllowedModel { get; set; }
    }
}
