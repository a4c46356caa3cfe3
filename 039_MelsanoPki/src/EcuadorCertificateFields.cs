/*
 * Combines five issuer-specific readers over one certificate into a single set of Ecuadorian
 * identity fields. The constructor builds all five readers from the same PKCertificate. Each
 * public property asks them in a fixed order: Cydetor, Security Data, ANF AC, ANF High Assurance
 * CA, then Consejo de la Judicatura. It returns the first answer that is neither null nor empty.
 * Fields that only two readers supply, such as Ruc, Cargo or Telefono, consult just Cydetor and
 * Security Data. mapCertificateType walks the readers in the same order to collapse each reader's
 * own type enum into the shared three-value CertificateTypes.
 */
using System;
using System.Linq;

namespace Melsano.Pki
{
    public partial class EcuadorCertificateFields
    {
        /// <summary>
        /// Each reader is built once in the constructor and held for the object's lifetime, and
        /// every property getter reads through these same instances.
        /// </summary>
        private readonly EcuadorCydetorCertificateFields cydetor;
        private readonly EcuadorSecurityDataFields securityData;
        private readonly EcuadorAnfACFields anfac;
        private readonly EcuadorAnfHighAssuranceCAFields anfHighAssurance;
        private readonly EcuadorConsejoJudicaturaCertificateFields cjCertificate;

        /// <summary>
        /// All five readers are created unconditionally, even when the certificate comes from just
        /// one issuer. The shown readers' getters return null or an empty string when their data is
        /// missing, and firstNonEmpty skips those values.
        /// </summary>
        internal EcuadorCertificateFields(PKCertificate certificate)
        {
            this.cydetor = new EcuadorCydetorCertificateFields(certificate);
            this.securityData = new EcuadorSecurityDataFields(certificate);
            this.anfac = new EcuadorAnfACFields(certificate);
            this.anfHighAssurance = new EcuadorAnfHighAssuranceCAFields(certificate);
            this.cjCertificate = new EcuadorConsejoJudicaturaCertificateFields(certificate);
        }

        private EcuadorCydetorCertificateFields getCydetor()
        {
            return this.cydetor;
        }

        private EcuadorSecurityDataFields getSecurityData()
        {
            return this.securityData;
        }

        private EcuadorAnfACFields getAnfac()
        {
            return this.anfac;
        }

        private EcuadorAnfHighAssuranceCAFields getAnfHighAssurance()
        {
            return this.anfHighAssurance;
        }

        private EcuadorConsejoJudicaturaCertificateFields getConsejoJudicatura()
        {
            return this.cjCertificate;
        }

        /// <summary>
        /// Example: Cydetor returns null, Security Data returns "" and ANF AC returns "0123456789".
        /// firstNonEmpty skips the first two and returns the ANF AC value. If all five are null or
        /// empty, the result is null.
        /// </summary>
        public string CedulaDeIdentidad
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().CedulaDeIdentidad,
                    this.getSecurityData().CedulaDeIdentidad,
                    this.getAnfac().CedulaDeIdentidad,
                    this.getAnfHighAssurance().CedulaDeIdentidad,
                    this.getConsejoJudicatura().CedulaDeIdentidad);
            }
        }

        /// <summary>
        /// Only Cydetor and Security Data take part, so ANF and Consejo de la Judicatura
        /// certificates contribute nothing to this field.
        /// </summary>
        public string Pasaporte
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Pasaporte,
                    this.getSecurityData().Pasaporte
                );
            }
        }

        public string Rup
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Rup,
                    this.getSecurityData().Rup
                );
            }
        }

        public string Ruc
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Ruc,
                    this.getSecurityData().Ruc
                );
            }
        }

        /// <summary>
        /// Cydetor contributes its NombresCompletos value here rather than its Nombres; the other
        /// four readers supply their Nombres.
        /// </summary>
        public string Nombres
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().NombresCompletos,
                    this.getSecurityData().Nombres,
                    this.getAnfac().Nombres,
                    this.getAnfHighAssurance().Nombres,
                    this.getConsejoJudicatura().Nombres);
            }
        }

        /// <summary>
        /// The Cydetor, Security Data and Consejo de la Judicatura readers join surname parts with
        /// a space. They yield an empty string rather than null when no part exists, and
        /// firstNonEmpty treats that the same as missing.
        /// </summary>
        public string Apellidos
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Apellidos,
                    this.getSecurityData().Apellidos,
                    this.getAnfac().Apellidos,
                    this.getAnfHighAssurance().Apellidos,
                    this.getConsejoJudicatura().Apellidos);
            }
        }

        public string Cargo
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Cargo,
                    this.getSecurityData().Cargo
                );
            }
        }

        public string Direccion
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Direccion,
                    this.getSecurityData().Direccion
                );
            }
        }

        public string Ciudad
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Ciudad,
                    this.getSecurityData().Ciudad,
                    this.getAnfac().Ciudad,
                    this.getAnfHighAssurance().Ciudad,
                    this.getConsejoJudicatura().Ciudad);
            }
        }

        public string Pais
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Pais,
                    this.getSecurityData().Pais,
                    this.getAnfac().Pais,
                    this.getAnfHighAssurance().Pais,
                    this.getConsejoJudicatura().Pais
                );
            }
        }


        public string Telefono
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().Telefono,
                    this.getSecurityData().Telefono
                );
            }
        }

        public string RazonSocial
        {
            get
            {
                return firstNonEmpty(
                    this.getCydetor().RazonSocial,
                    this.getSecurityData().RazonSocial
                );
            }
        }

        /// <summary>
        /// Scans the values in argument order and returns the first one that is neither null nor
        /// empty; a whitespace-only string counts as present. Returns null when every value is null
        /// or empty, or when no values are passed.
        /// </summary>
        private string firstNonEmpty(params string[] values)
        {
            return values.FirstOrDefault(v => !String.IsNullOrEmpty(v));
        }

        /// <summary>
        /// Issuer-neutral type. Readers' enums are translated case by case in mapCertificateType,
        /// not by numeric cast, so their numbering need not match this one.
        /// </summary>
        public enum CertificateTypes
        {
            Unknown = 0,
            PersonaNatural = 1,
            PersonaJuridica = 2
        }

        /// <summary>
        /// Returns the first definite natural or legal classification found in reader priority
        /// order. A reader that reports Unknown, or another value such as Security Data's
        /// RepresentanteLegal or Ssl, matches no case and falls through to the next reader.
        /// </summary>
        private CertificateTypes mapCertificateType()
        {
            // CYDETOR
            switch (this.getCydetor().CertificateType)
            {
                case EcuadorCydetorCertificateFields.CertificateTypes.PersonaNatural:
                    return CertificateTypes.PersonaNatural;
                case EcuadorCydetorCertificateFields.CertificateTypes.PersonaJuridica:
                    return CertificateTypes.PersonaJuridica;
            }
            // Security Data
            switch (this.getSecurityData().CertificateType)
            {
                case EcuadorSecurityDataFields.CertificateTypes.PersonaNatural:
                    return CertificateTypes.PersonaNatural;
                case EcuadorSecurityDataFields.CertificateTypes.PersonaJuridica:
                    return CertificateTypes.PersonaJuridica;
            }
            // ANF AC
            switch (this.getAnfac().CertificateType)
            {
                // The ANF readers call the natural-person type PersonaFisica, so it is mapped to
                // PersonaNatural.
                case EcuadorAnfACFields.CertificateTypes.PersonaFisica:
                    return CertificateTypes.PersonaNatural;
                case EcuadorAnfACFields.CertificateTypes.PersonaJuridica:
                    return CertificateTypes.PersonaJuridica;
            }
            // ANF High Assurance CA
            switch (this.getAnfHighAssurance().CertificateType)
            {
                case EcuadorAnfHighAssuranceCAFields.CertificateTypes.PersonaFisica:
                    return CertificateTypes.PersonaNatural;
                case EcuadorAnfHighAssuranceCAFields.CertificateTypes.PersonaJuridica:
                    return CertificateTypes.PersonaJuridica;
            }
            // Consejo Judicatura
            switch (this.getConsejoJudicatura().CertificateType)
            {
                case EcuadorConsejoJudicaturaCertificateFields.CertificateTypes.PersonaNatural:
                    return CertificateTypes.PersonaNatural;
                case EcuadorConsejoJudicaturaCertificateFields.CertificateTypes.PersonaJuridica:
                    return CertificateTypes.PersonaJuridica;
            }

            // Reached only when no reader reported a natural-person or legal-person type.
            return CertificateTypes.Unknown;
        }
    }
}
