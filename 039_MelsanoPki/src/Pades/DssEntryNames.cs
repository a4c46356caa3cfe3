/*
 * Defines constant string keys in two groups, six plural names and six matching singular names,
 * with a separate VRI key between them.
 */
namespace Melsano.Pki.Pades
{
    internal static class DssEntryNames
    {
        public const string Certs = "Certs";
        /// <summary>
        /// Values differ in casing from the member names, for example Crls holds "CRLs", so any
        /// matching must use the constant's value rather than its name.
        /// </summary>
        public const string Crls = "CRLs";
        public const string Ocsps = "OCSPs";
        public const string PbadPolicyArtifacts = "PBAD_PolicyArtifacts";
        public const string PbadLpaArtifacts = "PBAD_LpaArtifacts";
        public const string PbadLpaSignatures = "PBAD_LpaSignatures";
        public const string Vri = "VRI";
        public const string Cert = "Cert";
        public const string Crl = "CRL";
        public const string Ocsp = "OCSP";
        public const string PbadPolicyArtifact = "PBAD_PolicyArtifact";
        public const string PbadLpaArtifact = "PBAD_LpaArtifact";
        public const string PbadLpaSignature = "PBAD_LpaSignature";
    }
}
