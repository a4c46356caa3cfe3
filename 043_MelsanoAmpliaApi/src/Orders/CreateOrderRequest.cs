using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Orders
{
    /// <summary>
    /// <para>Models a request to create an order with specified free fields.</para>
    /// <para>
    /// A client may select a Template whose values will define the underlying Subject Template to be issued, and/or select a Certificate
    /// (by its serial number) to have its metadata copied and thus some of the underlying Subject Template fields filled.
    /// </para>
    /// </summary>
    public class CreateOrderRequest
    {
        /// <summary>
        /// The identifier of the Template to use.
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// Optional. The binary CMS-encoded signed bytes of one of the caller's valid Certificates, from which the Order
        /// will inherit some characteristics such as Certificate Authority, Template, Kind and Key Media.
        /// </summary>
        public byte[] CopyFromCertificate { get; set; }

        /// <summary>
        /// Field to be filled in the underlying issuance requirements. Usually the name of the Subject.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Only required for Templates that specify the EmailAddress as required. Field to be filled in the underlying issuance requirements.
        /// </summary>
        [EmailAddress]
        public string EmailAddress { get; set; }
        
        /// <summary>
        /// Only required for Brazilian Cryptotech Templates that specify ICP fields as required.
        /// </summary>
        public PkiBrazilOrderFieldsModel PkiBrazil { get; set; }
    }
}
