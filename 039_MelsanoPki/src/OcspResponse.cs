using System;
using System.Text;

using BC = Org.BouncyCastle;

using BCX509 = Org.BouncyCastle.X509;
using BCOcsp = Org.BouncyCastle.Ocsp;
using System.Net.Http;
using System.Net.Http.Headers;



namespace Melsano.Pki {
	/// <summary>
	/// <para xml:lang="pt-br">Tipo que representa a resposta de uma consulta OCSP.</para>
	/// <para xml:lang="en">Type representing an OCSP response.</para>
	/// </summary>
	internal class OcspResponse {

		BCOcsp.OcspResp ocspResponse;


        /// <summary>
        /// Read lazily and cached after the first access.
        /// </summary>
        OcspStatus? _Status;
        /// <summary>
        /// <para xml:lang="pt-br">Obtém o status da resposta OCSP.</para>
        /// </summary>
        internal OcspStatus Status
        {
            get
            {
                if (!_Status.HasValue)
                {
                    _Status = getStatus();
                }
                return _Status.Value;
            }
        }

        /// <summary>
        /// <para xml:lang="pt-br">Indica se a resposta OCSP foi bem sucedida.</para>
        /// <para xml:lang="en">Indicates if an OCSP response was successful.</para>
        /// </summary>
        public bool Success
        {
            get
            {
                return Status == OcspStatus.Successful;
            }
        }

        /// <summary>
        /// <para xml:lang="pt-br">Retorna uma instância da classe OcspResponse a partir de um array de bytes.</para>
        /// <para xml:lang="en">Returns an instance of the OcspResponse class based on a byte array.</para>
        /// </summary>
        /// <param name="encodedResponse">
        /// <para xml:lang="pt-br">Os bytes do objeto OCSP.</para>
        /// <para xml:lang="en">The bytes of the OCSP object.</para>
        /// </param>
        /// <returns></returns>
        public static OcspResponse GetInstance(byte[] encodedResponse)
        {
            return new OcspResponse(encodedResponse);
        }

        public string GetResponseStatusMessage()
        {
            return Language.GetString<OcspStatus>(Status);
        }

        /// <summary>
        /// <para xml:lang="pt-br">Obtém o objeto Ocsp carregado na resposta OCSP.</para>
        /// </summary>
        /// <returns>
        /// <para xml:lang="pt-br">Instância do objeto Ocsp carregado na resposta OCSP.</para>
        /// </returns>
        public Ocsp GetOcsp()
        {
            if (!Success)
            {
                throw new Exception(t.A(1625918810) + Status.ToString());
            }

            // Assumes the response body is a basic OCSP response; any other response type fails
            // this cast.
            return Ocsp.GetInstance((BC.Ocsp.BasicOcspResp)ocspResponse.GetResponseObject());
        }

        private OcspResponse(byte[] encodedResponse)
        {
            try
            {
                // Parse errors are wrapped so callers get one exception type for bytes that are
                // not an OCSP response.
                ocspResponse = new BC.Ocsp.OcspResp(encodedResponse);
            }
            catch (Exception ex)
            {
                throw new Exception(t.A(1625918743), ex);
            }
        }

        private OcspStatus getStatus()
        {
            try
            {
                if (ocspResponse != null)
                {
                    // The numeric response status is cast directly to OcspStatus, so the enum
                    // values must match the protocol codes.
                    return (OcspStatus)ocspResponse.Status;
                }
            }
            catch (Exception e)
            {
                Logger.Trace(t.A(1625919206) + e);
            }
            // On any failure Unknown is returned, so Success is false and GetOcsp throws instead
            // of decoding.
            return OcspStatus.Unknown;
        }
    }


}
