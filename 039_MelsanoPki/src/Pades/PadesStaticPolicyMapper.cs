/*
 * Returns one fixed PAdES policy, set at construction, from both mapper interfaces, whatever
 * signer is asked about.
 */
namespace Melsano.Pki.Pades
{
    internal class PadesStaticPolicyMapper : IPadesPolicyMapper, IPadesPolicyMapperBySignerInfo
    {
        private PadesPolicySpec m_padesPolicy = null;

        public PadesStaticPolicyMapper(PadesPolicySpec padesPolicy)
        {
            m_padesPolicy = padesPolicy;
        }


        /// <summary>
        /// Both overloads ignore their argument, and a null policy given to the constructor comes
        /// back as null.
        /// </summary>
        public PadesPolicySpec GetPolicy(PKCertificate signerCert)
        {
            return m_padesPolicy;
        }

        public PadesPolicySpec GetPolicy(PadesSignerInfo padesSignerInfo)
        {
            return m_padesPolicy;
        }
    }
}
