/*
 * Paginated filters for the orders report. Every member is nullable, so each filter can be left
 * unset. The list members take several values of one kind, such as multiple issue types, statuses
 * or certificate type Ids.
 */
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Reports
{
    public class OrdersReportSearchParams : PaginatedSearchParams
    {
        /// <summary>
        /// DateFilterType selects which kind of order date the MinDate and MaxDate bounds refer to.
        /// </summary>
        public OrdersReportDateFilterTypes? DateFilterType { get; set; }
        public DateTimeOffset? MinDate { get; set; }
        public DateTimeOffset? MaxDate { get; set; }

        /// <summary>
        /// Unlike the single-valued filters, this list can hold several issue types at once.
        /// </summary>
        public List<IssueTypes> IssueTypes { get; set; }

        public string OrderNumber { get; set; }
        public List<Guid> CertificateTypeIds { get; set; }
        public string CertificateSerialNumber { get; set; }
        /// <summary>
        /// bool? gives three states: true, false, or null for no value.
        /// </summary>
        public bool? HasConfirmation { get; set; }
        public List<OrderStatus> OrderStatus { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Email { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string ValidationAgentName { get; set; }
        public string ValidationAgentIdentifier { get; set; }
        public List<ConfirmationRequirementReasons> ConfirmationRequirementReasons { get; set; }
        public List<WaitingResourcesReasons> WaitingResourcesReasons { get; set; }

        /// <summary>
        /// HasCnh and CnhUploaded are three-state filters, like HasConfirmation.
        /// </summary>
        public bool? HasCnh { get; set; }
        public bool? CnhUploaded { get; set; }
    }
}
