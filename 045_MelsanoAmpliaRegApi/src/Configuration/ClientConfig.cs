/*
 * Bundles the settings a client receives. These cover OIDC options, the subscription header name
 * and two special subscription ids, and flags for email and SMS. They also hold site and
 * parent-integration details, UI labels, portal service entries, the maximum file size, the number
 * of subscriptions to show, and the TelreTo endpoint.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Configuration
{
    public class ClientConfig
    {
        public ClientOidcConfig Oidc { get; set; }

        public string SubscriptionHeader { get; set; }

        public Guid SubscriptionRoot { get; set; }

        public Guid SubscriptionNoFilter { get; set; }

        public bool EmailEnabled { get; set; }

        public string SiteName { get; set; }

        public string SiteUrl { get; set; }

        public string WebPkiLicense { get; set; }

        public int MaxFileSize { get; set; }

        public bool SmsEnabled { get; set; }

        public bool HasParentIntegration { get; set; }

        public string ParentName { get; set; }

        public string ParentUrl { get; set; }

        public string ParentUserTemplatePath { get; set; }

        public ClientLabelsConfig Labels { get; set; }

        public List<PortalServiceModel> Services { get; set; }

        public int MaxShowingSubscriptions { get; set; }

        public string TelreToEndpoint { get; set; }
    }
}
