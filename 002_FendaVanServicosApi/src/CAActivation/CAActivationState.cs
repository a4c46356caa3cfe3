using System;

namespace FendaVan.Servicos.Api.CAActivation
{
    /// <summary>
    /// Activation state of a certificate automation
    /// </summary>
    public class CAActivationState
    {
        /// <summary>
        /// User that authorized this CA's activation
        /// </summary>
        public Guid? AuthorizedBy { get; set; }


        /// <summary>
        /// Has this activation been authorized?
        /// </summary>
        public bool IsAuthorized => AuthorizedBy.HasValue;



        /// <summary>
        /// Name of the authorized CA
        /// </summary>
        public string CAName { get; set; }


        /// <summary>
        /// Key parameters for the CA
        /// </summary>
        public Guid? KeyId { get; set; }


        /// <summary>
        /// Certificate paramters for the CA
        /// </summary>
        public Guid? CertId { get; set; }


        /// <summary>
        /// The configured CA (Will be null until a successfull activation is made)
        /// </summary>
        public Guid? CAId { get; set; }


        /// <summary>
        /// Has the CA been successfully activated?
        /// </summary>
        public bool CAActivated { get; set; }


        /// <summary>
        /// Has the ampliaReg been successfully updated?
        /// </summary>
        public bool AmpliaRegUpdated { get; set; }


        /// <summary>
        /// Has the CA activation been completed?
        /// </summary>
        public bool IsCompleted => AmpliaRegUpdated;
    }
}
