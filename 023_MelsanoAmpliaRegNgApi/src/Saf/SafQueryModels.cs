using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    /// <summary>
    /// The structure of the local query data.
    /// </summary>
    public class SafQueryData
    {
        /// <summary>
        /// The list of identifiers of the selected characteristics for the occurrence's informant.
        /// </summary>
        public List<Guid> Features { get; set; }
    }

    /// <summary>
    /// Fields shared by every SAF search record: when the search was made, who requested it, and
    /// how many occurrences it found.
    /// </summary>
    public class SafSearch
    {
        /// <summary>
        /// The date of the search.
        /// </summary>
        public DateTimeOffset SearchDate { get; set; }

        /// <summary>
        /// The name of the entity that requested the search.
        /// </summary>
        public string AuthorityName { get; set; }

        /// <summary>
        /// The total number of occurrences found for the informed parameters.
        /// </summary>
        public int Matches { get; set; }
    }

    /// <summary>
    /// Search record for a search made from an order's person and organization data.
    /// </summary>
    public class SafSearchByOrderData : SafSearch
    {
        /// <summary>
        /// The CPF of the person of the order.
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// The name of the person of the order.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The email address of the person of the order.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The CNPJ of the organization of the order.
        /// </summary>
        public string Cnpj { get; set; }

        /// <summary>
        /// The name of the organization of the order.
        /// </summary>
        public string OrganizationName { get; set; }
    }

    /// <summary>
    /// Search record for a search made from the features selected for an informant.
    /// </summary>
    public class SafSearchByQuery : SafSearch
    {
        /// <summary>
        /// The list of features selected by the informant, to define the search filter.
        /// </summary>
        public List<Guid> Features { get; set; }
        
        /// <summary>
        /// The identification status of the dubious informant.
        /// </summary>
        public bool Suspect { get; set; }

        /// <summary>
        /// The Registration Authority operator name. Always applies when the informant is listed in an alert.
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// The Registration Authority operator identifier. Always applies when the informant is listed in an alert.
        /// </summary>
        public string AgentIdentifier { get; set; }
    }
}
