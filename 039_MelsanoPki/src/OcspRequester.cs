using System;

using BC = Org.BouncyCastle;
using BCS = Org.BouncyCastle.Security;
using BCX509 = Org.BouncyCastle.X509;
using BCAsn1 = Org.BouncyCastle.Asn1;
using CYDETOR = Org.BouncyCastle.Asn1.Esf;
using BCX509Store = Org.BouncyCastle.X509.Store;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;

namespace Melsano.Pki {
	/// <summary>
	/// <para xml:lang="pt-br">Classe que efetua uma requisição OCSP.</para>
	/// </summary>
	internal class OcspRequester {

		/// <summary>
		/// <para xml:lang="pt-br">URL do(s) serviço(s) OCSP.</para>
		/// </summary>
		private Uri Url;

		/// <summary>
		/// <para xml:lang="pt-br">Certificado de autenticação a ser usado no TLS.</para>
		/// </summary>
		private X509Certificate2 clientCertificate = null;


        /// <summary>
        /// No client certificate, so the HTTP call is made without TLS client authentication.
        /// </summary>
        public OcspRequester(Uri url)
        {
            Url = url;
        }

        /// <summary>
		/// <para xml:lang="pt-br">Inicializa uma instância da classe OcspRequester</para>
		/// </summary>
		/// <param name="url">
		/// <para xml:lang="pt-br">URL do(s) serviço(s) OCSP.</para>
		/// </param>
		/// <param name="clientCertificate">
		/// <para xml:lang="pt-br">Certificado de autenticação a ser usado no TLS.</para>
		/// </param>
		public OcspRequester(Uri url, PKCertificateWithKey clientCertificate) {
			Url = url;
			// A null certificate means no client authentication. A non-null one must expose a CAPI
			// certificate, because that is what the HTTP layer presents in TLS.
			if (clientCertificate != null) {
				if (clientCertificate.CapiCertificate == null) {
					throw new ArgumentException(t.A(1625918482));
				}
				this.clientCertificate = clientCertificate.CapiCertificate;
			}
		}

		internal OcspResponse DummyRequest() {
			// Uses the same configured timeout as regular requests.
			return request(null, PkiConfig.TimestampRequestTimeout, true);
		}

		/// <summary>
		/// <para xml:lang="pt-br">Efetua uma consulta ao OCSP.</para>
		/// </summary>
		/// <param name="certificate">
		/// <para xml:lang="pt-br">Certificado cujo estado será verificado.</para>
		/// </param>
		public OcspResponse Request(Certificate certificate) {
			return request(certificate, PkiConfig.TimestampRequestTimeout);
		}

        /// <summary>
        /// <para xml:lang="pt-br">Efetua uma consulta ao OCSP.</para>
        /// </summary>
        /// <param name="timeout">
        /// <para xml:lang="pt-br">Valor de timeout das requisições.</para>
        /// </param>
        public OcspResponse Request(Certificate certificate, TimeSpan timeout)
        {
			return request(certificate, timeout);
		}

        private OcspResponse request(Certificate certificate, TimeSpan timeout, bool dummy = false) {
			var gen = new OcspRequestGenerator();

            if (dummy)
            {
                gen.DummyRequest();
            }
            else
            {
                gen.AddRequest(certificate);
            }

            // Always assume nonce support for now
            gen.SetNonce(DateTime.Now.Ticks);


            var request = gen.Generate();


            var options = new WebRequestOptions
            {
                Method = HttpMethods.Post,
                Body = request.GetDerEncoded(),
                ClientCertificate = this.clientCertificate,
                ContentType = t.A(1625918552),
                Accept = t.A(1625918907),
            };

            byte[] responseBody = null;
			try {
				// Transport failures and decoding failures are wrapped in separate exceptions, so
				// callers can tell them apart; the cause stays in the inner exception.
				responseBody = InternalUtil.DownloadData(Url, timeout, t.A(1625918875), options);
			} catch (Exception ex) {
				throw new Exception(t.A(1625918950), ex);
			}

            try
            {
                // A non-successful response status is not rejected here. Callers see it through
                // Success, and GetOcsp throws for it.
                var response = OcspResponse.GetInstance(responseBody);

                return response;
            }
            catch (Exception ex)
            {
                throw new Exception(t.A(1625918939), ex);
            }
        }
	}
}
