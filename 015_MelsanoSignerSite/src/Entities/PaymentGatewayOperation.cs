/*
 * Records one operation exchanged with a payment gateway as a database entity. Each NotMapped enum
 * or offset date is persisted through a companion string code or UTC DateTime property, and that
 * property's getter and setter read and write it, so the two stay in step. The gateway reply is
 * kept both raw and split into error code, message and details, next to optional links to a
 * subscription, an invoice and the gateway's own invoice.
 */
using Melsano.Spa.Engine;
using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class PaymentGatewayOperation
    {
        public Guid Id { set; get; }
        
        [NotMapped]
        public DateTimeOffset Date { set; get; }
        
        /// <summary>
        /// Persisted form of Date. Reading converts any offset to UTC, so 10:00 at -03:00 gives
        /// 13:00. Writing takes the value as UTC, and a Local-kind value throws unless the
        /// machine's offset is zero.
        /// </summary>
        public DateTime DateUtc
        {
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
            get => Date.UtcDateTime;
        }

        [NotMapped]
        public PaymentGatewayTypes Gateway { set; get; }

        [Required, MaxLength(10)]
        public string GatewayCode
        {
            // The stored code is decoded into Gateway through EnumEncoding. TypeCode and
            // StatusCode follow the same pattern, with column limits of 4 and 1 characters.
            set => Gateway = EnumEncoding.GetValue<PaymentGatewayTypes>(value);
            get => EnumEncoding.GetCode(Gateway);
        }

        [MaxLength(64)]
        public string GatewayAccountKey { set; get; }

        [NotMapped]
        public PaymentGatewayOperationTypes Type { set; get; }

        [Required, MaxLength(4)]
        public string TypeCode
        {
            set => Type = EnumEncoding.GetValue<PaymentGatewayOperationTypes>(value);
            get => EnumEncoding.GetCode(Type);
        }
        
        [NotMapped]
        public PaymentGatewayOperationStatus Status { set; get; }

        [Required, MaxLength(1)]
        public string StatusCode
        {
            set => Status = EnumEncoding.GetValue<PaymentGatewayOperationStatus>(value);
            get => EnumEncoding.GetCode(Status);
        }
        public decimal? Value { set; get; }

        public Guid? SubscriptionId { set; get; }

        public int? InvoiceId { set; get; }

        public Guid? GatewayInvoiceId { set; get; }

        [MaxLength(64)]
        public string GatewayInvoiceKey { set; get; }

        [MaxLength(3)]
        public string LrCode { set; get; }

        [MaxLength(50)]
        public string ErrorCode { set; get; }

        [MaxLength(1000)]
        public string ErrorMessage { set; get; }
        public string RawResponse { set; get; }

        [MaxLength(1000)]
        public string Details { set; get; }
    }
}
