/*
 * Extends OrganizationInfoModel with integer counts of concluded and pending documents, folders
 * and templates, a TotalDocumentsTreshold value, the permissions, webhook settings and a payment
 * debt flag.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationDetailsModel : OrganizationInfoModel
    {
        public int TotalConcludedDocuments { get; set; }
        public int TotalPendingDocuments { get; set; }
        public int TotalDocumentsTreshold { get; set; }
        public int TotalFolders { get; set; }
        public int TotalTemplates { get; set; }

        public OrganizationPermissionsModel Permissions { get; set; }
        public List<WebhookSettingsModel> Webhooks { get; set; }
        public bool HasPaymentDebt { get; set; }
    }
}
