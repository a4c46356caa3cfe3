using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Finds issuer certificates in the local cache and, on a miss, downloads them from the
    /// certificate's AIA addresses into that cache.
    /// </summary>
    class OnlineCertificateStore
    {
        /// <summary>
        /// Declared but not used in the code shown; downloads are limited only by the per-URI
        /// already-downloaded list.
        /// </summary>
        private static readonly TimeSpan minimumTimeSpanBetweenDownloads = TimeSpan.FromMinutes(1);
        private static OnlineCertificateStore _instance = null;
        public static OnlineCertificateStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OnlineCertificateStore();
                }
                return _instance;
            }
        }


        /// <summary>
        /// URIs that already gave certificates. Only successful downloads are added, so failed URIs
        /// are tried again on each lookup.
        /// </summary>
        private List<string> _alreadyDownloaded;

        private OnlineCertificateStore()
        {
            _alreadyDownloaded = new List<string>();
        }


        private List<PKCertificate> getCertificatesFromCache()
        {
            var result = new List<PKCertificate>();
            try
            {
                var files = Directory.GetFiles(InternalUtil.CertificatesCachePath);
                foreach (var file in files)
                {
                    try
                    {
                        var cert = PKCertificate.Decode(File.ReadAllBytes(file));
                        result.Add(cert);
                    }
                    catch(Exception ex)
                    {
                        Logger.Warning(ex, "Couldn't load certificate from cache. File {0}", file);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Couldn't list certificates from cache");
            }
            return result;
        }


        /// <summary>
        /// Order: local cache, then each CA Issuers URI, then the OCSP responder. Each successful
        /// download is followed by another cache lookup, since the downloaded certificates may not
        /// include the one wanted.
        /// </summary>
        public PKCertificate GetByIssuerAndSerialNumber(Name issuerName, System.Numerics.BigInteger serialNumber, AuthorityInformationAccess authorityInformationAccess)
        {
            // busca no cache local de certificados
            var cert = LocalCertificateCache.Instance.GetCertificate(issuerName, serialNumber);
            if (cert != null)
                return cert;

            // se não tem info do local do cert, nem tenta baixar
            if (authorityInformationAccess == null)
                return null;

            // baixa certificados dos emissores dos certs da corrente
            foreach (var url in authorityInformationAccess.CAIssuersUris)
            { 
                if (url == null)
                    continue;

                if (downloadCertificates(url))
                {
                    // retry, não trata se falha
                    cert = LocalCertificateCache.Instance.GetCertificate(issuerName, serialNumber);
                    if (cert != null)
                        return cert;
                }
            }

            // se não tentou pegar da InfoAccess (CAIssuersUris no BC), tenta pelo OCSP
            if (authorityInformationAccess.OcspUri != null)
            {
                // Reached only when no CA Issuers download gave the wanted certificate; the
                // responder's response can carry certificates.
                if (downloadCertificatesByOcsp(authorityInformationAccess.OcspUri))
                {
                    // retry, não trata se falha
                    cert = LocalCertificateCache.Instance.GetCertificate(issuerName, serialNumber);
                    if (cert != null)
                        return cert;
                }
            }

            return null;
        }


        /// <summary>
        /// Same order as the issuer-and-serial lookup, searching by key identifier.
        /// </summary>
        public PKCertificate GetByKeyIdentifier(byte[] keyIdentifier, AuthorityInformationAccess authorityInformationAccess)
        {
            // busca no cache local de certificados
            var cert = LocalCertificateCache.Instance.GetCertificate(keyIdentifier);
            if (cert != null)
                return cert;

            // se não tem info do local do cert, nem tenta baixar
            if (authorityInformationAccess == null)
                return null;

            // baixa certificados dos emissores dos certs da corrente
            foreach (var url in authorityInformationAccess.CAIssuersUris)
            {
                if (url == null)
                    continue;

                if (downloadCertificates(url))
                {
                    // retry, não trata se falha
                    cert = LocalCertificateCache.Instance.GetCertificate(keyIdentifier);
                    if (cert != null)
                        return cert;
                }
            }

            // se não tentou pegar da InfoAccess (CAIssuersUris no BC), tenta pelo OCSP
            if (authorityInformationAccess.OcspUri != null)
            {
                if (downloadCertificatesByOcsp(authorityInformationAccess.OcspUri))
                {
                    // retry, não trata se falha
                    cert = LocalCertificateCache.Instance.GetCertificate(keyIdentifier);
                    if (cert != null)
                        return cert;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns at the first stage that gives any match. The result is an empty list, never
        /// null, when nothing is found.
        /// </summary>
        public List<PKCertificate> GetBySubjectName(Name subjectName, AuthorityInformationAccess authorityInformationAccess)
        {
            // busca no cache local de certificados
            var certs = new List<PKCertificate>();
            // Once a step yields matches the method returns, so certs never holds results from
            // more than one cache lookup.
            certs.AddRange(LocalCertificateCache.Instance.GetCertificates(subjectName));
            if (certs.Count > 0)
                return certs;

            // se não tem info do local do cert, nem tenta baixar
            if (authorityInformationAccess == null)
                return certs;

            // baixa certificados dos emissores dos certs da corrente
            foreach (var url in authorityInformationAccess.CAIssuersUris)
            {
                if (url == null)
                    continue;

                if (downloadCertificates(url))
                {
                    // retry, não trata se falha
                    certs.AddRange(LocalCertificateCache.Instance.GetCertificates(subjectName));
                    if (certs.Count > 0)
                        return certs;
                }
            }

            // se não tentou pegar da InfoAccess (CAIssuersUris no BC), tenta pelo OCSP
            if (authorityInformationAccess.OcspUri != null)
            {
                if (downloadCertificatesByOcsp(authorityInformationAccess.OcspUri))
                {
                    // retry, não trata se falha
                    certs.AddRange(LocalCertificateCache.Instance.GetCertificates(subjectName));
                    if (certs.Count > 0)
                        return certs;
                }
            }

            return certs;
        }


        private bool downloadCertificates(Uri uri)
        {
            // se já baixou, assume que o download deu certo
            if (alreadyDownloaded(uri))
                return true;
            
            
            Logger.Trace("Downloading certificate, uri={0}", uri);

            // faz o download do certificado base64 de url
            byte[] downloadedData = null;
            try
            {
                // A failed direct download is only logged; the Lapp client is then tried as a
                // fallback.
                downloadedData = InternalUtil.DownloadData(uri, PkiConfig.CAIssuersDownloadTimeout, "The certificate could not be downloaded");
            }
            catch(Exception ex)
            {
                Logger.Warning(ex, "Error downloading certificates from {0}", uri);
            }

            // tenta baixar via lapp
            if (downloadedData == null)
            {
                downloadedData = Lapp.LappClient.Instance.DownloadCertificate(uri);
            }

            // se não baixou nada, não foi válido
            if (downloadedData == null)
            {
                return false;
            }
            
            // pode ser um certificado PKI base64 (formato do ITI)
            try
            {
                // A single DER or PEM certificate is tried first; on failure the same bytes are
                // tried as PKCS#7 SignedData.
                LocalCertificateCache.Instance.AddCertificate(PKCertificate.Decode(downloadedData));

                // The URI is recorded only after the certificate reaches the cache.
                addDownloadedUri(uri);

                return true;
            }
            catch
            {
                // continua se não é válido
            }


            // ou pode ser um PKCS#7 SignedData
            try
			{
                var signedDataCertificates = tryDecodeSignedData(downloadedData);
                // A SignedData with no decodable certificates counts as a failure and the URI is
                // not recorded.
                if (signedDataCertificates.ListAny())
                {
                    signedDataCertificates.ForEach(x => LocalCertificateCache.Instance.AddCertificate(x));

                    addDownloadedUri(uri);

                    return true;
                }
                // continua se não é válido
            }
            catch
            {
                // continua se não é válido
            }

            Logger.Warning("Unknown format for certificate obtained from CA Issuers, url={0}", uri);

			return false;
		}


        private bool downloadCertificatesByOcsp(Uri uri)
        {
            // se já baixou, assume que o download deu certo
            if (alreadyDownloaded(uri))
                return true;

            try
            {
                var requester = new OcspRequester(uri);
                // The response is used only for the certificates it carries, which are added to
                // the local cache.
                var response = requester.DummyRequest();
                if (response.Success)
                {
                    var ocsp = response.GetOcsp();
                    // A successful response without certificates counts as failure, so the
                    // responder is asked again on the next lookup.
                    if (ocsp.Certificates.ListAny())
                    {
                        ocsp.Certificates.ForEach(x => LocalCertificateCache.Instance.AddCertificate(x));

                        addDownloadedUri(uri);

                        return true;
                    }
                }
            }
            catch
            {
                // continua se não é válido
            }

            return false;
        }


        private bool alreadyDownloaded(Uri uri)
        {
            lock (_alreadyDownloaded)
            {
                // URIs are compared by their ToString form.
                return _alreadyDownloaded.Contains(uri.ToString());
            }
        }


        private void addDownloadedUri(Uri uri)
        {
            lock (_alreadyDownloaded)
            {
                // The check keeps the list free of duplicates when two threads finish the same
                // download.
                if(!_alreadyDownloaded.Contains(uri.ToString()))
                    _alreadyDownloaded.Add(uri.ToString());
            }
        }


        private List<PKCertificate> tryDecodeSignedData(byte[] content)
        {
            try
            {
				// Accepts PEM or BER input; any decoding error becomes a FormatException, which
				// the caller catches.
				var asn = InternalUtil.ReadPemOrBer(content, PemObjects.Pkcs7);
                var contentInfo = BC.Asn1.Cms.ContentInfo.GetInstance(asn);
                return getCertificatesFromSignedData(contentInfo);
            }
            catch (Exception ex)
            {
                throw new FormatException("Couldn't decode certificates from CA Issuers", ex);
            }
        }


        private List<PKCertificate> getCertificatesFromSignedData(BC.Asn1.Cms.ContentInfo contentInfo)
        {
            var signedData = BC.Asn1.Cms.SignedData.GetInstance(contentInfo.Content);
            var certs = new List<PKCertificate>();
            foreach(BC.Asn1.Asn1Object cert in signedData.Certificates)
            {
                // A certificate that cannot be decoded is skipped, so one bad entry does not
                // discard the others.
                try
                {
                    certs.Add(PKCertificate.Decode(cert.GetEncoded()));
                }
                catch
                {
                    // não faz nada se tiver certificados inválidos, pula para o próximo
                }
            }

            return certs;
        }
	}
}
