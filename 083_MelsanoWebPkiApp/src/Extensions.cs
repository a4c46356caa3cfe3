/*
 * Turns certificate data and certificate order parameters into view models for display. The
 * certificate mapper picks a display name, splits distinguished names onto separate lines and
 * merges several countries' identifier fields into shared slots. The order mapper formats its CPF
 * value through the private cpfFormatted helper and its phone number through ToPhoneNumber. All
 * methods are static and share no state.
 */
using System;
using System.Linq;
using PhoneNumbers;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;
using Melsano.WebPkiApp.Models;

namespace Melsano.WebPkiApp
{
    public static class Extensions
    {
        /// <summary>
        /// The display name is CompanyName when a Cnpj is present and Responsavel otherwise,
        /// falling back to SubjectDisplayName when the chosen value is null.
        /// </summary>
        public static CertificateItem ToViewModel(this PKCertificate certificate)
        {
            // Each comma in the distinguished names becomes a newline and the space after it
            // stays, so "CN=A, O=B" shows as "CN=A" and " O=B". IsExpired is computed once at
            // mapping time and is not refreshed later. Each South America slot takes the first
            // non-null of the Ecuador, Peru and Paraguay values.
            return new CertificateItem()
            {
                Thumbprint = certificate.ThumbprintSHA256,
                SubjectDisplayName = (certificate.PkiBrazil.Cnpj != null ?
                    certificate.PkiBrazil.CompanyName : certificate.PkiBrazil.Responsavel) ?? certificate.SubjectDisplayName,
                SubjectName = certificate.SubjectName.ToString(true).Replace(",", "\n"),
                IssuerDisplayName = certificate.IssuerDisplayName,
                IssuerName = certificate.IssuerName.ToString(true).Replace(",", "\n"),
                Email = certificate.EmailAddress,
                Validity = certificate.ValidityEnd,
                ValidityShortDate = certificate.ValidityEnd.Date.ToShortDateString(),
                IsExpired = DateTimeOffset.Now > certificate.ValidityEnd,
                PkiBrazilCnpj = certificate.PkiBrazil.CnpjFormatted,
                PkiBrazilCpf = certificate.PkiBrazil.CpfFormatted,
                PkiBrazilOab = string.IsNullOrEmpty(certificate.PkiBrazil.OabNumero) ? null :
                    (certificate.PkiBrazil.OabNumero + " / " + certificate.PkiBrazil.OabUF),
                PkiBrazilResponsavel = certificate.PkiBrazil.Responsavel,
                PkiBrazilRg =
                    string.IsNullOrEmpty(certificate.PkiBrazil.RGNumero) ? null :
                    (certificate.PkiBrazil.RGNumero + " (" + certificate.PkiBrazil.RGEmissor + " / " + certificate.PkiBrazil.RGEmissorUF + ")"),
                PkiSouthAmericaRuc = certificate.PkiEcuador.Ruc ?? certificate.PkiPeru.RUC ?? certificate.PkiParaguay.RUC,
                PkiSouthAmericaCI = certificate.PkiEcuador.CedulaDeIdentidad ?? certificate.PkiPeru.DNI ?? certificate.PkiParaguay.CI,
                PkiArgentinaCuil = certificate.PkiArgentina.Cuil,
                PkiArgentinaCuit = certificate.PkiArgentina.Cuit

            };
        }

        /// <summary>
        /// Numbers without an international prefix are read as belonging to defaultRegion and then
        /// written in national format.
        /// </summary>
        public static string ToPhoneNumber(this string number, string defaultRegion = "BR")
        {
            try
            {
                var phoneNumberUtil = PhoneNumberUtil.GetInstance();
                var phoneNumber = phoneNumberUtil.Parse(number, defaultRegion);
                return phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.NATIONAL);
            }
            catch
            {

                // Any exception during parsing or formatting returns the input unchanged, so a bad
                // number is shown as typed and mapping never fails here.
                return number;
            }
        }

        /// <summary>
        /// BirthDate becomes the midnight DateTime's default string, so it includes a time part in
        /// the current culture. OrganizationalUnits ["A","B"] becomes "A; B", and a missing or
        /// empty list gives null. Oab and RG are null when their number is empty, otherwise for
        /// example "123 / SP".
        /// </summary>
        public static CertificateOrderModel ToViewModel(this PkiBrazilCertificateParameters parameters)
        {
            return new CertificateOrderModel()
            {
                Email = parameters.EmailAddress,
                BirthDate = parameters?.BirthDate?.Date.ToString(),
                Cnpj = parameters.Cnpj,
                CompanyName = parameters.CompanyName,
                Country = parameters.Country,
                Cpf = parameters.Cpf?.cpfFormatted(),
                Format = parameters.Format.ToString(),
                Name = parameters.Name,
                Oab = string.IsNullOrEmpty(parameters.OabNumero) ? null :
                    (parameters.OabNumero + " / " + parameters.OabUF),
                Organization = parameters.Organization,
                OrganizationalUnits = parameters.OrganizationalUnits?.Any() == true ? string.Join("; ", parameters.OrganizationalUnits) : null,
                PhoneNumber = parameters.PhoneNumber.ToPhoneNumber("BR"),
                RG =
                    string.IsNullOrEmpty(parameters.RGNumero) ? null :
                    (parameters.RGNumero + " (" + parameters.RGEmissor + " / " + parameters.RGEmissorUF + ")")
            };
        }

        /// <summary>
        /// Only strings of exactly 11 characters are reshaped, for example "12345678901" becomes
        /// "123.456.789-01". Null, empty and other lengths are returned as they are.
        /// </summary>
        private static string cpfFormatted(this string cpf)
        {
            if (string.IsNullOrEmpty(cpf) || cpf.Length != 11) return cpf;
            return cpf.Substring(0, 3) + "." + cpf.Substring(3, 3) + "." + cpf.Substring(6, 3) + "-" + cpf.Substring(9, 2);
        }
    }
}
