/*
 * Adapts the untyped ICertificateFormatter contract to formatters that work on one concrete pair
 * of certificate and template parameter types. Each public entry point casts its
 * CertificateParameters and TemplateParameters arguments to the generic types and forwards them to
 * a protected typed overload that subclasses override. Subclasses declare which certificate kinds
 * they handle through two flags. GetSupportedKinds reports those flags, and the two formatting
 * entry points check them before casting. Typed overloads that a formatter does not need either do
 * nothing, return their input or throw NotSupportedException.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;

namespace Melsano.Amplia.Site.CertificateFormatting
{
    public abstract class BaseCertificateFormatter<TCertificateParameters, TTemplateParameters> :
        ICertificateFormatter
        where TCertificateParameters : CertificateParameters
        where TTemplateParameters : TemplateParameters
    {
        /// <summary>
        /// Builds a new list on each call from the two support flags. With the defaults the list
        /// holds only PublicKeyCertificate, and a formatter that turns off both flags gets an empty
        /// list.
        /// </summary>
        public List<CertificateKinds> GetSupportedKinds()
        {
            var kinds = new List<CertificateKinds>();
            if (SupportsPublicKeyCertificates)
                kinds.Add(CertificateKinds.PublicKeyCertificate);
            if (SupportsAttributeCertificates)
                kinds.Add(CertificateKinds.AttributeCertificate);
            return kinds;
        }

        /// <summary>
        /// By default only public-key certificates are supported. A subclass that handles attribute
        /// certificates overrides these flags, and the public FormatPKCertificate and
        /// FormatAttributeCertificate entry points consult them.
        /// </summary>
        protected virtual bool SupportsPublicKeyCertificates => true;

        protected virtual bool SupportsAttributeCertificates => false;

        protected virtual TTemplateParameters GetDefaultTemplate()
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor on the template
            // type and throws MissingMethodException otherwise, so a subclass whose type lacks one
            // must override this method.
            return Activator.CreateInstance<TTemplateParameters>();
        }

        protected virtual TCertificateParameters GetSampleOrderParameters()
        {
            // This has the same parameterless-constructor requirement as GetDefaultTemplate, here
            // applied to the certificate parameter type.
            return Activator.CreateInstance<TCertificateParameters>();
        }

        protected abstract CertificateCommonParameters GetCommonParametersAsync(
            TCertificateParameters certParams,
            TTemplateParameters templateParameters);

        public void FillFromCertificate(
            CertificateParameters certParams,
            PKCertificate certificate)
        {
             // The cast runs before the typed overload, so a mismatched parameter type fails here
             // with InvalidOperationException even though the default overload does nothing.
             FillFromCertificateAsync(CastCertificateParameters(certParams), certificate);
        }

        protected virtual void FillFromCertificateAsync(
            TCertificateParameters certParams,
            PKCertificate certificate)
        {
        }
                

        protected virtual TCertificateParameters ValidateOrder(
            TCertificateParameters certParams,
            TTemplateParameters templateParams)
        {
            // By default the order is accepted as it is and the same instance is returned. An
            // override may return a normalized copy instead, and the public ValidateOrder hands
            // that copy back to its caller.
            return certParams;
        }

        protected abstract void FormatPKCertificate(
            PKCertificateGenerator certGen,
            TCertificateParameters certParams,
            TTemplateParameters templateParams,
            KeyMedia? keyMedia);

        protected virtual void FormatAttributeCertificate(
            AttributeCertificateGenerator certGen,
            TCertificateParameters certParams,
            TTemplateParameters templateParams,
            PKCertificate issuer)
        {
            throw new NotSupportedException();
        }

        protected abstract List<EntityChange> CompareTemplates(
            TTemplateParameters currentParameters,
            TTemplateParameters newParameters);

        protected virtual void ValidateTemplate(TTemplateParameters templateParams)
        {
        }

        protected abstract TCertificateParameters DecodePKCertificate(PKCertificate certificate);

        protected virtual TCertificateParameters DecodeAttributeCertificate(AttributeCertificate certificate)
        {
            throw new NotSupportedException();
        }

        protected virtual TCertificateParameters CastCertificateParameters(CertificateParameters parameters)
        {
            // A non-null object of a different type causes an InvalidOperationException whose
            // message names both the expected type and the actual type.
            if (!(parameters is TCertificateParameters))
                throw new InvalidOperationException("Expected certificate parameters of type " +
                                                    typeof(TCertificateParameters).FullName + ", received " +
                                                    parameters.GetType().FullName);
            return (TCertificateParameters)parameters;
        }

        protected virtual TTemplateParameters CastTemplateParameters(TemplateParameters parameters)
        {
            // Unlike certificate parameters, a null template is allowed and reaches the typed
            // overload as null, so overrides must handle a missing template.
            if (parameters == null)
                return null;
            if (!(parameters is TTemplateParameters))
                throw new InvalidOperationException("Expected template parameters of type " +
                                                    typeof(TTemplateParameters).FullName + ", received " +
                                                    parameters.GetType().FullName);
            return (TTemplateParameters)parameters;
        }

        /// <summary>
        /// These explicit interface implementations let the protected typed methods keep the same
        /// names as the interface methods while the interface still receives base-typed results.
        /// </summary>
        TemplateParameters ICertificateFormatter.GetDefaultTemplate()
        {
            return GetDefaultTemplate();
        }
        
        CertificateParameters ICertificateFormatter.GetSampleOrderParameters()
        {
            return GetSampleOrderParameters();
        }

        public List<EntityChange> CompareTemplates(TemplateParameters currentParameters, TemplateParameters newParameters)
        {
            return CompareTemplates(
                CastTemplateParameters(currentParameters),
                CastTemplateParameters(newParameters));
        }

        public void ValidateTemplate(TemplateParameters templateParams)
        {
            ValidateTemplate(CastTemplateParameters(templateParams));
        }

        public CertificateCommonParameters GetCommonParametersAsync(CertificateParameters certParams, TemplateParameters templateParams)
        {
            return GetCommonParametersAsync(CastCertificateParameters(certParams),
                CastTemplateParameters(templateParams));
        }

        public CertificateParameters ValidateOrder(CertificateParameters certParams, TemplateParameters templateParams)
        {
            return ValidateOrder(CastCertificateParameters(certParams),
                CastTemplateParameters(templateParams));
        }

        public void FormatPKCertificate(PKCertificateGenerator certGen,
            CertificateParameters certParams,
            TemplateParameters templateParams,
            KeyMedia? keyMedia)
        {
            // The flag is checked before any cast, so a formatter without public-key support
            // rejects the call with NotSupportedException whatever parameters are passed.
            if (!SupportsPublicKeyCertificates)
                throw new NotSupportedException("This certificate formatter does not support public key certificates");
            FormatPKCertificate(certGen,
                CastCertificateParameters(certParams),
                CastTemplateParameters(templateParams),
                keyMedia);
        }

        public void FormatAttributeCertificate(
            AttributeCertificateGenerator certGen,
            CertificateParameters certParams,
            TemplateParameters templateParams,
            PKCertificate issuer)
        {
            if (!SupportsAttributeCertificates)
                throw new NotSupportedException(
                    "This certificate formatter does not support attribute certificates");
            FormatAttributeCertificate(certGen,
                CastCertificateParameters(certParams),
                CastTemplateParameters(templateParams), issuer);
        }

        public CertificateParameters DecodeCertificate(Certificate certificate)
        {
            // Dispatches on the runtime type of the certificate. Any Certificate that is neither a
            // PKCertificate nor an AttributeCertificate raises NotSupportedException.
            if (certificate is PKCertificate)
            {
                return DecodePKCertificate((PKCertificate)certificate);
            }
            else if (certificate is AttributeCertificate)
            {
                return DecodeAttributeCertificate((AttributeCertificate)certificate);
            }
            throw new NotSupportedException();
        }
    }

}
