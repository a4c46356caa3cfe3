/*
 * Holder-update requests, generic over a parameters class that derives from
 * UpdateHolderInformationParameters. Each of the four subclasses (Brazil, Paraguay, Cabo Verde,
 * Ssl) fixes its certificate format through a get-only override, so the format follows the
 * parameter type chosen and is never read from input. Standard DataAnnotations cap lengths and
 * check digit or character patterns. ConditionalRequired, BirthDate, ParaguayRuc, PhoneNumber and
 * CountryCode attributes add further checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Contact;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    /// <summary>
    /// The where clause restricts TParams to UpdateHolderInformationParameters subclasses.
    /// Parameters must be non-null, while CustomerAccountId is nullable and has no attribute.
    /// </summary>
    public class UpdateHolderInformationRequest<TParams> where TParams : UpdateHolderInformationParameters
    {
        [Required] public TParams Parameters { get; set; }
        [ConditionalRequired(false)] public ContactData Contact { get; set; }
        public Guid? CustomerAccountId { get; set; }
    }

    public abstract class UpdateHolderInformationParameters
    {
        /// <summary>
        /// Abstract and get-only, so deserialization cannot set it; each subclass returns one fixed
        /// CertificateFormats value.
        /// </summary>
        public abstract Amplia.Api.CertificateFormats Format { get; }
    }

    public class BrazilUpdateHolderParameters : UpdateHolderInformationParameters
    {
        public override Amplia.Api.CertificateFormats Format => Amplia.Api.CertificateFormats.Cpf;

        [MaxLength(20)]
        public string Identification { get; set; }
        public BrazilIdentificationTypes? IdentificationType { get; set; }
        [MaxLength(10)]
        public string IdentificationExpediter { get; set; }
        [MaxLength(10)]
        public string IdentificationFederativeUnit { get; set; }

        /// <summary>
        /// Accepts zero to eleven digits: "12345678901" passes, while "123456789012" and "1234-5"
        /// fail. RegularExpressionAttribute treats null and empty as valid.
        /// </summary>
        [RegularExpression("^\\d{0,11}$")]
        public string Nis { get; set; }

        /// <summary>
        /// Same rule as Nis, with up to twelve digits.
        /// </summary>
        [RegularExpression("^\\d{0,12}$")]
        public string Cei { get; set; }

        /// <summary>
        /// Same rule, with up to fourteen digits.
        /// </summary>
        [RegularExpression("^\\d{0,14}$")]
        public string Caepf { get; set; }

        /// <summary>
        /// Brazil uses the address subclass that adds ZipCode, District and Complement.
        /// </summary>
        [ConditionalRequired(false)] public BrazilHolderAddressRequest Address { get; set; }
    }

    public class ParaguayUpdateHolderParameters : UpdateHolderInformationParameters
    {
        public override Amplia.Api.CertificateFormats Format => Amplia.Api.CertificateFormats.Paraguay;

        /// <summary>
        /// Gender is the only member here given ConditionalRequired(true); every other use passes
        /// false.
        /// </summary>
        [ConditionalRequired(true)] public ParaguayGenderTypes? Gender { get; set; }

        [ConditionalRequired(false)]
        [MaxLength(100)]
        public string GivenNames { get; set; }

        [ConditionalRequired(false)]
        [MaxLength(100)]
        public string Surnames { get; set; }

        /// <summary>
        /// Paraguay is the only parameters class here that takes a birth date, checked by the
        /// BirthDate attribute.
        /// </summary>
        [ConditionalRequired(false)]
        [BirthDate]
        public DateTime? BirthDate { get; set; }

        [ConditionalRequired(false)] public BaseHolderAddressRequest Address { get; set; }

        [MaxLength(200)]
        public string OrganizationName { get; set; }

        [MaxLength(100)]
        public string OrganizationUnit { get; set; }

        [MaxLength(200)]
        public string Application { get; set; }

        [MaxLength(100)]
        public string OrganizationTitle { get; set; }


        /// <summary>
        /// The RUC has no length cap here; only the ParaguayRuc attribute checks it.
        /// </summary>
        [ParaguayRuc]
        public string OrganizationRuc { get; set; }
    }

    /// <summary>
    /// Adds ZipCode and District under ConditionalRequired(false), while Complement has no
    /// attribute at all.
    /// </summary>
    public class BrazilHolderAddressRequest : BaseHolderAddressRequest
    {
        [ConditionalRequired(false)] public string ZipCode { get; set; }
        [ConditionalRequired(false)] public string District { get; set; }
        public string Complement { get; set; }
    }

    /// <summary>
    /// Address fields shared by the Brazil and Paraguay parameters; each has
    /// ConditionalRequired(false) and no length cap.
    /// </summary>
    public class BaseHolderAddressRequest
    {
        [ConditionalRequired(false)] public string Country { get; set; }
        [ConditionalRequired(false)] public string Street { get; set; }
        [ConditionalRequired(false)] public string StateCode { get; set; }
        [ConditionalRequired(false)] public string City { get; set; }
        [ConditionalRequired(false)] public string Number { get; set; }
    }

    public class CaboVerdeUpdateHolderParameters : UpdateHolderInformationParameters
    {
        public override Amplia.Api.CertificateFormats Format => Amplia.Api.CertificateFormats.CaboVerde;

        /// <summary>
        /// MinLength and MaxLength skip null, so Nif may be omitted. When given it needs 4 to 20
        /// digits: "1234" passes, "123" fails on length and "12A4" fails the pattern.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression("^[0-9]*$")]
        public string Nif { get; set; }

        [MaxLength(100)]
        public string GivenNames { get; set; }

        [MaxLength(100)]
        public string Surnames { get; set; }

        [MaxLength(200)]
        public string OrganizationTradeName { get; set; }

        /// <summary>
        /// Same 4-to-20 length as Nif, but letters are allowed: "AB12" passes and "AB-12" fails.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression("^[0-9a-zA-Z]*$")]
        public string Identification { get; set; }

        [Amplia.Api.CountryCode]
        public string IdentificationCountryCode { get; set; }

        [MaxLength(100)]
        public string Title { get; set; }
        
        [MaxLength(100)]
        public string OrganizationUnit { get; set; }
        
        [MaxLength(200)]
        public string Organization { get; set; }

        /// <summary>
        /// BirthCountryCode is the only Cabo Verde field marked ConditionalRequired.
        /// </summary>
        [ConditionalRequired(false)]
        [Amplia.Api.CountryCode]
        public string BirthCountryCode { get; set; }
        
        [MaxLength(100)]
        public string State { get; set; }
        [MaxLength(100)]
        public string Locality { get; set; }
    }

    public class SslUpdateHolderParameters : UpdateHolderInformationParameters
    {
        public override Amplia.Api.CertificateFormats Format => Amplia.Api.CertificateFormats.Ssl;

        [MaxLength(20)] public string SerialNumber { get; set; }
        [Amplia.Api.CountryCode] public string CountryCode { get; set; }
        [MaxLength(200)] public string Organization { get; set; }
        [MaxLength(100)] public string OrganizationUnit { get; set; }
        [MaxLength(200)] public string PrimaryDnsName { get; set; }
        [MaxLength(200)] public string State { get; set; }
        [MaxLength(200)] public string Locality { get; set; }
        [MaxLength(200)] public string StreetAddress { get; set; }
        public List<string> AlternativeDnsNames { get; set; }
        public BusinessCategories? BusinessCategory { get; set; }

        /// <summary>
        /// Up to 16 letters, digits, spaces or hyphens: "1000-001" passes, "1000_001" fails.
        /// </summary>
        [MaxLength(16)]
        [RegularExpression("^[A-Za-z0-9 -]*$")]
        public string ZipCode { get; set; }
        [Amplia.Api.CountryCode] public string EVCountryCode { get; set; }
    }
}
