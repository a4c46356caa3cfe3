/*
 * Holds an authentication code sent to a user for electronic signing, with optional links to a
 * flow action and to an ElectronicSignatureBatch. It counts messages sent and verification
 * attempts and keeps the phone number or email the code went to. The expiration time is stored as
 * a UTC column. The recipient type is kept as a short EnumEncoding code.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class ElectronicSignatureAuthenticationCode
    {
        public Guid Id { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public FlowAction FlowAction { get; set; }
        public Guid? FlowActionId { get; set; }
        public ElectronicSignatureBatch ElectronicSignatureBatch { get; set; }
        public Guid? ElectronicSignatureBatchId { get; set; }

        public string Code { get; set; }
        public int NumberOfMessagesSent { get; set; }
        public int NumberOfAttempts { get; set; }
        public string PhoneNumber { get; set; }
        [MaxLength(200)]
        public string EmailAddress { get; set; }
        [NotMapped]
        public DateTimeOffset ExpirationDate { get; set; }
        public DateTime ExpirationDateUtc { get { return ExpirationDate.UtcDateTime; } set { ExpirationDate = new DateTimeOffset(value, TimeSpan.Zero); } }

        [NotMapped]
        public RecipientType RecipientType { get; set; }
        [Required, MaxLength(5)]
        public string RecipientTypeCode
        {
            // Because the getter encodes the non-nullable enum, the required column always
            // receives a code, even for the default value.
            get { return EnumEncoding.GetCode(RecipientType); }
            set { RecipientType = EnumEncoding.GetValue<RecipientType>(value); }
        }
    }
}
