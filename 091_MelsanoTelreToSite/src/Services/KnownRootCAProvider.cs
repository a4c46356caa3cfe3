/*
 * Supplies a fixed set of root CA certificates and trust arbitrators, each built on first access
 * through a Lazy field. Certificates are decoded from named .cer resources through the injected
 * resource loader. A missing or malformed resource therefore fails when its property is first
 * read, not at construction. Both arbitrators read certificate properties, so reading an
 * arbitrator also loads the root it trusts.
 */
using System;
using Melsano.Pki;
using Melsano.Spa.Engine.Services;

namespace Melsano.TelreTo.Site.Services
{
    public class KnownRootCAProvider
    {
        private readonly IResourceLoader resourceLoader;

        private readonly Lazy<PKCertificate> pkiBrazilRootCAv5;
        /// <summary>
        /// Each property forces its Lazy on first read, and later reads return the same instance.
        /// </summary>
        public PKCertificate PkiBrazilRootCAv5 => pkiBrazilRootCAv5.Value;

        private readonly Lazy<PKCertificate> melsanoRootCAv3;
        public PKCertificate MelsanoRootCAv3 => melsanoRootCAv3.Value;

        private readonly Lazy<PKCertificate> solutiTestRootCAv2;
        public PKCertificate SolutiTestRootCAv2 => solutiTestRootCAv2.Value;

        private readonly Lazy<PKCertificate> fendaVanRootCAv1;
        public PKCertificate FendaVanRootCAv1 => fendaVanRootCAv1.Value;

        private readonly Lazy<ITrustArbitrator> melsanoTestTrustArbitrator;
        public ITrustArbitrator MelsanoTestTrustArbitator => melsanoTestTrustArbitrator.Value;

        private readonly Lazy<ITrustArbitrator> fendaVanTrustArbitrator;
        public ITrustArbitrator FendaVanTrustArbitrator => fendaVanTrustArbitrator.Value;

        public KnownRootCAProvider(IResourceLoader resourceLoader)
        {
            this.resourceLoader = resourceLoader;
            // Lazy<T> built from a factory is thread-safe by default, so concurrent first reads
            // decode each file once. If the factory throws, the exception is cached and rethrown
            // on every later read.
            this.pkiBrazilRootCAv5 = new Lazy<PKCertificate>(() => getRootCA("PkiBrazilRootCAv5.cer"));
            this.melsanoRootCAv3 = new Lazy<PKCertificate>(() => getRootCA("MelsanoRootCAv3.cer"));
            this.solutiTestRootCAv2 = new Lazy<PKCertificate>(() => getRootCA("SolutiTestRootCAv2.cer"));
            this.fendaVanRootCAv1 = new Lazy<PKCertificate>(() => getRootCA("FendaVanRootCAv1.cer"));
            this.melsanoTestTrustArbitrator = new Lazy<ITrustArbitrator>(getMelsanoTestTrustArbitrator);
            // This arbitrator trusts only the FendaVanRootCAv1 root, and building it forces that
            // certificate to load.
            this.fendaVanTrustArbitrator = new Lazy<ITrustArbitrator>(() => new TrustedRoots(this.FendaVanRootCAv1));
        }

        private PKCertificate getRootCA(string filename)
        {
            return PKCertificate.Decode(this.resourceLoader.GetFile(filename));
        }

        /// <summary>
        /// Combines the PkiBrazil and Windows trust stores with the MelsanoRootCAv3 root, so a
        /// chain accepted by any one of them can be trusted.
        /// </summary>
        private ITrustArbitrator getMelsanoTestTrustArbitrator()
        {
            var tas = new System.Collections.Generic.List<ITrustArbitrator>() { TrustArbitrators.PkiBrazil, TrustArbitrators.Windows };
            // Reading MelsanoRootCAv3 here loads that certificate when the arbitrator is first
            // built.
            tas.Add(new TrustedRoots(this.MelsanoRootCAv3));
            return new LinkedTrustArbitrator(tas.ToArray());
        }
    }
}
