/*
 * One row of a certificate search result: holder and organization identity, order number, download
 * link, validity window, revocation date, order status and certificate type name. IsExpired and
 * IsOperative are plain flags set by whoever fills the row; nothing here computes them from the
 * dates.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class CertificateSearchItem
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string OrderNumber { get; set; }
        public string CertificateDownloadLink { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationIdentifier { get; set; }
        public DateTimeOffset ValidityStartDate { get; set; }
        public DateTimeOffset ValidityEndDate { get; set; }
        /// <summary>
        /// Nullable, unlike the two validity dates, which are non-nullable and default to
        /// DateTimeOffset.MinValue if left unset.
        /// </summary>
        public DateTimeOffset? RevocationDate { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public bool IsExpired { get; set; }
        public ParaguayDocumentTypes? ParaguayIdentificationType { get; set; }
        public string CertificateTypeName { get; set; }
        public bool IsOperative { get; set; }
    }
}
