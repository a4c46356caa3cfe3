using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.SignatureExplorers;
using NLog;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api
{
    /// <summary>
    /// Controller do serviço de CAdES no qual a TelreTo atua.
    /// </summary>
    /// 
    [ValidateModelState]
    public class CadesSignatureController : BaseApiController
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Método para iniciar a criação de uma assinatura no padrão CAdES.
        /// </summary>
        /// <param name="request">Os parâmetros para a criação da assinatura.</param>
        /// <returns>O token criado e os parâmetros para a próxima etapa.</returns>
        /// <remarks>
        /// **Próxima etapa:**: Invocar o javascript no cliente passando os parâmetros de próximo passo obtidos com este método.
        /// </remarks>
        /// 
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/CadesSignatures"), ResponseType(typeof(CadesSignaturePostResponse))]
        public async Task<IHttpActionResult> Post(CadesSignaturePostRequestV1 request)
        {
            logger.Debug($"Action started: POST Api/CadesSignatures -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}");

            var user = await GetApplicationUserAsync();

            // The V1 request carries raw content, so both the file to sign and the CMS to co-sign
            // are wrapped with FromContent; V3 below takes file models instead.
            var startRequest = new SignatureProcess.StartRequest(SignatureTypes.Cades, RequestFile.FromContent(request.ContentToSign), request)
            {
                CadesCmsToCoSign = RequestFile.FromContent(request.CmsToCoSign),
                CadesEncapsulateContent = request.EncapsulateContent
            };

            // Start creates the token that the SignedBytes or Finalize step later refers to, so
            // the Location and response must come from this result.
            var result = await SignatureProcess.Start(OwinDbContext, user, startRequest, ClientLibHeader);

            // The path is absolute, so only the scheme and host of the incoming request survive;
            // every version returns a Location under the unversioned Api/CadesSignatures route.
            var resultLocation = new System.Uri(this.Request.RequestUri, $"/Api/CadesSignatures/{result.Token}");
            var response = result.Fill(new CadesSignaturePostResponse());

            logger.Trace($"Action ended: POST Api/CadesSignatures -- userId: {UserId}");

            return Created(resultLocation, response);
        }

        /// <summary>
        /// Same flow as V1, but it also forwards DataHashes, which lets a client start a signature
        /// from pre-computed hashes instead of the content itself.
        /// </summary>
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/v2/CadesSignatures"), ResponseType(typeof(CadesSignaturePostResponse))]
        public async Task<IHttpActionResult> Post(CadesSignaturePostRequestV2 request)
        {
            logger.Debug($"Action started: POST Api/v2/CadesSignatures -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}");

            var user = await GetApplicationUserAsync();

            var startRequest = new SignatureProcess.StartRequest(SignatureTypes.Cades, RequestFile.FromContent(request.ContentToSign), request)
            {
                CadesCmsToCoSign = RequestFile.FromContent(request.CmsToCoSign),
                CadesEncapsulateContent = request.EncapsulateContent,
                DataHashes = request.DataHashes
            };

            var result = await SignatureProcess.Start(OwinDbContext, user, startRequest, ClientLibHeader);

            var resultLocation = new System.Uri(this.Request.RequestUri, $"/Api/CadesSignatures/{result.Token}");
            var response = result.Fill(new CadesSignaturePostResponse());

            logger.Trace($"Action ended: POST Api/v2/CadesSignatures -- userId: {UserId}");

            return Created(resultLocation, response);
        }

        /// <summary>
        /// V3 differs from V2 only in reading the file to sign and the CMS to co-sign as file
        /// models through FromModel.
        /// </summary>
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/v3/CadesSignatures"), ResponseType(typeof(CadesSignaturePostResponse))]
        public async Task<IHttpActionResult> Post(CadesSignaturePostRequestV3 request)
        {
            logger.Debug($"Action started: POST Api/v3/CadesSignatures -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}");

            var user = await GetApplicationUserAsync();

            var startRequest = new SignatureProcess.StartRequest(SignatureTypes.Cades, RequestFile.FromModel(request.FileToSign), request)
            {
                CadesCmsToCoSign = RequestFile.FromModel(request.CmsToCoSign),
                CadesEncapsulateContent = request.EncapsulateContent,
                DataHashes = request.DataHashes
            };

            var result = await SignatureProcess.Start(OwinDbContext, user, startRequest, ClientLibHeader);

            var resultLocation = new System.Uri(this.Request.RequestUri, $"/Api/CadesSignatures/{result.Token}");
            var response = result.Fill(new CadesSignaturePostResponse());

            logger.Trace($"Action ended: POST Api/v3/CadesSignatures -- userId: {UserId}");

            return Created(resultLocation, response);
        }

        /// <summary>
        /// Finaliza uma etapa de uma operação de assinatura CAdES passando todos os parâmetros.
        /// </summary>
        /// <param name="token">O token retornado na criação da operação.</param>
        /// <param name="request">Os parâmetros para a conclusão da etapa.</param>
        /// <returns>O resultado do processo de assinatura (em caso de sucesso).</returns>
        /// 
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/CadesSignatures/{token}/SignedBytes"), ResponseType(typeof(CadesSignaturePostSignedBytesResponse))]
        public async Task<IHttpActionResult> PostSignedBytes(string token, CadesSignaturePostSignedBytesRequest request)
        {
            // The null-conditional operators keep this log line from throwing on a missing request
            // or signature; the call to complete below still reads request.Signature directly.
            logger.Debug($"Action started: POST Api/CadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}, userId: {UserId}, signatureLen: {request?.Signature?.Length}");

            var response = await complete(token, request.Signature);

            logger.Trace($"Action ended: POST Api/CadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}");

            return response;
        }

        /// <summary>
        /// Finaliza uma etapa de uma operação de assinatura CAdES com parâmetros reduzidos.
        /// </summary>
        /// <param name="token">O token retornado na criação da operação.</param>
        /// <returns>O resultado do processo de assinatura (em caso de sucesso).</returns>
        /// <remarks>
        /// Utilizar este método somente quando os parâmetros totais forem muito grandes, o que inviabilizaria a comunicação dos mesmos com as limitações de tamanho. Nesse caso, eles são inferidos do lado do servidor.
        /// </remarks>
        /// 
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/CadesSignatures/{token}/Finalize"), ResponseType(typeof(CadesSignaturePostSignedBytesResponse))]
        public async Task<IHttpActionResult> Finalize(string token)
        {
            logger.Debug($"Action started: POST Api/CadesSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}, userId: {UserId}");

            // A null signature tells CompleteAsync to infer the signed bytes on the server side,
            // as described for this shortened completion step.
            var response = await complete(token, null);

            logger.Trace($"Action ended: POST Api/CadesSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}");

            return response;
        }

        // processamento comum a vários métodos.
        private async Task<IHttpActionResult> complete(string token, byte[] signature)
        {
            ApplicationUser user = await GetApplicationUserAsync();

            // CanStore is false here, so this older completion path returns the CMS bytes inline
            // and never produces a blob link.
            SignatureResultModel resultModel = await SignatureProcess.CompleteAsync(
                OwinDbContext,
                user,
                SignatureTypes.Cades,
                token,
                signature,
                new SignatureProcess.CompleteOptions()
                {
                    CanStore = false
                },
                ClientLibHeader);

            // Only the CMS content, the certificate and the callback argument are copied; every
            // other field of the result model is left out of this response.
            var response = new CadesSignaturePostSignedBytesResponse()
            {
                Cms = resultModel.SignatureFile.Content,
                Certificate = resultModel.Certificate,
                CallbackArgument = resultModel.CallbackArgument
            };
            return Ok(response);
        }

        /// <summary>
        /// Finaliza uma etapa de uma operação de assinatura CAdES passando todos os parâmetros.
        /// </summary>
        /// <param name="token">O token retornado na criação da operação.</param>
        /// <param name="request">Os parâmetros para a conclusão da etapa.</param>
        /// <returns>Os resultados do processo de assinatura (em caso de sucesso).</returns>
        /// 
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/v2/CadesSignatures/{token}/SignedBytes"), ResponseType(typeof(SignatureResultModel))]
        public async Task<IHttpActionResult> CompleteV2(string token, CompleteSignatureRequest request)
        {
            logger.Debug($"Action started: POST Api/v2/CadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}, userId: {UserId}, signatureLen: {request?.Signature?.Length}");
            
            ApplicationUser user = await GetApplicationUserAsync();

            // Unlike the older path, storage is allowed and the blob is kept for
            // SignatureKeepAlive; ForceBlobResult lets the client ask for a blob even when inline
            // content would be returned.
            var resultModel = await SignatureProcess.CompleteAsync(
                OwinDbContext,
                user,
                SignatureTypes.Cades,
                token,
                request.Signature,
                new SignatureProcess.CompleteOptions()
                {
                    CanStore = true,
                    BlobKeepAlive = SignatureKeepAlive,
                    ForceBlobResult = request.ForceBlobResult
                },
                ClientLibHeader);

            // A download link is issued only when the result was stored as a blob, and it lasts as
            // long as the blob's keep-alive.
            if (resultModel.SignatureFile.BlobToken != null)
            {
                resultModel.SignatureFile.Url = IssueDownloadLink(resultModel.SignatureFile.BlobToken, SignatureKeepAlive);
            }
            logger.Trace($"Action ended: POST Api/v2/CadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}");
            
            return Ok(resultModel);
        }

        /// <summary>
        /// Consulta os algoritmos de hash necessários para submissão de uma assinatura CAdES com hashes pré-computados do conteúdo.
        /// </summary>
        /// <param name="file">O arquivo para o qual se está criando uma assinatura destacada. Caso se esteja criando uma contra-assinatura, este parâmetro precisa ser nulo.</param>
        /// <returns>Os algoritmos de hash necessários para submissão da assinatura com hashes pré-computados do conteúdo.</returns>
        /// <remarks>
        /// É fortemente recomendável que chame este método somente no caso de um cenário onde os hashes são de fato pré-computados. No cenário mais comum, onde não temos hashes pré-computados, esta chamada é desnecessária.
        ///
        /// A partir da versão 1.7 da Melsano PKI, assinaturas CAdES baseadas em PRE-HASHED DATA (estrutura id-aa-CMSAlgorithmProtection) são suportadas. Nesse caso, este método pode ser chamado para obter a relação de algoritmos que precisam ser utilizados. É recomendável utilizar esta nova técnica em vez de simplesmente realizar uma assinatura "PKCS#1 puro".
        /// </remarks>
        [RestrictTransaction(TransactionTypes.Invoke)]
        [HttpPost, Route("Api/CadesSignatures/RequiredHashes"), ResponseType(typeof(System.Collections.Generic.List<DigestAlgorithms>))]
        public async Task<IHttpActionResult> QueryDigestAlgorithms(FileModel file)
        {
            logger.Debug($"Action started: POST Api/CadesSignatures/RequiredHashes -- userId: { UserId}");

            System.Collections.Generic.List<DigestAlgorithms> resultList;

            using (System.IO.Stream contentStream = await GetFileStream(file))
            {
                // The posted file is opened as a CAdES signature, so this endpoint inspects an
                // existing CMS whose signers fix the algorithms a new pre-hashed signature must
                // match.
                var signature = Melsano.Pki.Cades.CadesSignature.Open(contentStream);
                var digestAlgs = new System.Collections.Generic.List<Melsano.Pki.DigestAlgorithm>();
                // When the content is encapsulated, no external hashes are needed and the list
                // stays empty, so an empty result means no pre-computed hash is required.
                if (!signature.HasEncapsulatedContent)
                {
                    // Distinct keeps one entry per algorithm; for example, three signers using
                    // SHA-256 and one using SHA-1 yield two entries.
                    digestAlgs.AddRange((from s in signature.Signers select s.DigestAlgorithm).Distinct());
                }
                resultList = digestAlgs.ConvertAll(a => ModelConversions.ToModel(a));
            }

            logger.Trace($"Action ended: POST Api/CadesSignatures/RequiredHashes -- userId: {UserId}");

            return Ok(resultList);
        }

        /// <summary>
        /// Recebe uma assinatura CAdES em PKCS#7 (CMS), faz a análise da mesma e opcionalmente efetua a validação da assinatura.
        /// </summary>
        /// <param name="request">Os parâmetros para a abertura de uma assinatura CAdES.</param>
        /// <returns>As informações da assinatura CAdES, bem como o resultado da validação.</returns>
        /// <remarks>
        /// Esta API é fornecida com propósitos de demonstração e não deve ser utilizada em produção. Esta API não faz verificação de revogação da cadeia, o que pode implicar que certificados revogados sejam reportados como válidos.
        /// </remarks>
        [RestrictTransaction(TransactionTypes.Validation)] // Operations that involve external access should be counted 
        [HttpPost, Route("Api/CadesSignatures/Open"), ResponseType(typeof(CadesSignatureModel))]
        public async Task<IHttpActionResult> OpenSignature(OpenCadesSignatureRequestModel request)
        {
            logger.Debug($"Action started: POST Api/CadesSignatures/Open -- userId: {UserId}, validate: {request.Validate}, securityContextId: {request.SecurityContextId}, defaultSignaturePolicyId: {request.DefaultSignaturePolicyId}");

            // The explorer is built from the request context and does both the parsing and the
            // optional validation, which is why this action is counted as a validation
            // transaction.
            var explorer = new CadesSignatureExplorer(AppRequestContext);

            var response = await explorer.OpenAsync(request);

            logger.Trace("Action ended: POST Api/CadesSignatures/Open -- userId: " + UserId);

            return Ok(response);
        }
    }
}
