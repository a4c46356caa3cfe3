/*
 * Drives a CaldaVio certificate issue from order lookup to the finished certificate, translating
 * between the site's issuing models and CaldaVio request and response types. Per-issue data lives
 * in a Base64 JSON session string. Each step decodes it, updates it and writes it back to
 * session.State, so the service itself keeps no per-issue fields. fillRequest copies the order id
 * and both passwords from that session into every later request. CompleteIssueAsync needs the
 * partition id saved by SetKeyInfoAsync and the CSR saved by GetAgreementAsync. Response data goes
 * through small mappers that pass nulls through.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NameModel = Melsano.Pki.Issuer.NameModel;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
    /// <summary>
    /// Issues certificates through the CaldaVio API in steps that share state only through the
    /// session string: StartIssueAsync, SetKeyInfoAsync, CustomizeCsrGeneration, GetAgreementAsync,
    /// then CompleteIssueAsync.
    /// </summary>
    public class CaldaVioIssuingService : ICertificateIssuingService
    {
        /// <summary>
        /// Prefixed by normalizeMobileNumber only to numbers whose length, after stripping and
        /// dropping leading zeros, equals DefaultCountryLocalNumberLength.
        /// </summary>
        const string DefaultCountryCode = "55";
        const int DefaultCountryLocalNumberLength = 11;

        private readonly ILogger<CaldaVioIssuingService> logger;
        private readonly CaldaVioClient caldaVioClient;
        private readonly IOptions<CaldaVioOptions> options;
        private readonly ModelConverter modelConverter;

        public CaldaVioIssuingService(ILogger<CaldaVioIssuingService> logger, CaldaVioClient caldaVioClient, IOptions<CaldaVioOptions> options, ModelConverter modelConverter)
        {
            this.logger = logger;
            this.caldaVioClient = caldaVioClient;
            this.options = options;
            this.modelConverter = modelConverter;
        }

        /// <summary>
        /// Looks up the order with the issue and additional secrets. On response code 1 it builds
        /// the session and fills subject data from the display fields; known failure messages map
        /// to failure values, and any other response throws.
        /// </summary>
        public async Task<CertificateIssuingServiceStartIssueResult> StartIssueAsync(StartIssueManagedCertificateRequest request)
        {
            var caldaVioReq = new GetCertificateDetailsRequest
            {
                CertificateId = request.OrderNumber,
                ManagementPassword = request.IssueSecret,
                IssuePassword = request.AdditionalIssueSecret,
                TokenSerial = "PSC"
            };
            var caldaVioResp = await caldaVioClient.GetCertificateDetailsAsync(caldaVioReq);

            var result = new CertificateIssuingServiceStartIssueResult();

            if (caldaVioResp.Code == 1)
            {
                // DadosExibicao is decoded with ApiConstants.DadosExibicaoEncoding and parsed as a
                // flat string map. Entries read by popCertificateInfoIfPresent are removed from
                // it, so only the remainder reaches Metadata below.
                var certInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(ApiConstants.DadosExibicaoEncoding.GetString(caldaVioResp.DadosExibicao));

                // CsrSubject comes from DadosCsr.Dns, or null when DadosCsr is null;
                // CustomizeCsrGeneration later applies it.
                var session = new CaldaVioSession
                {
                    CertificateId = request.OrderNumber,
                    ManagementPassword = request.IssueSecret,
                    PersonalizationPassword = request.AdditionalIssueSecret,
                    CsrSubject = caldaVioResp.DadosCsr?.Dns
                };

                result.Success = true;
                result.Session = new CertificateIssuingServiceIssueSession(session.Serialize());
                // Key size is fixed at 2048 for every CaldaVio order.
                result.KeySize = 2048;
                result.CertificateType = popCertificateInfoIfPresent(certInfo, "Tipo de certificado");
                result.SubjectEmailAddress = popCertificateInfoIfPresent(certInfo, "Endereço de e-mail");
                result.SubjectMobileNumber = normalizeMobileNumber(caldaVioResp.Celular);

                // A non-empty CNPJ entry selects the company subject; otherwise CPF and holder
                // name are used. In the company case the CPF entry is not popped, so if present it
                // stays in Metadata.
                var companyCnpj = popCertificateInfoIfPresent(certInfo, "CNPJ");
                if (!string.IsNullOrEmpty(companyCnpj))
                {
                    // PJ
                    result.SubjectIdentifier = Util.RemovePunctuation(companyCnpj);
                    result.SubjectDisplayName = popCertificateInfoIfPresent(certInfo, "Nome da empresa");
                }
                else
                {
                    // PF
                    var cpf = popCertificateInfoIfPresent(certInfo, "CPF");
                    // A missing CPF leaves SubjectIdentifier null instead of calling
                    // RemovePunctuation.
                    result.SubjectIdentifier = cpf != null ? Util.RemovePunctuation(cpf) : null;
                    result.SubjectDisplayName = popCertificateInfoIfPresent(certInfo, "Nome do titular");
                }

                result.Metadata = new NameValueCollection();
                // Runs after all pops, so Metadata holds only display fields not already mapped to
                // result properties.
                foreach (var pair in certInfo)
                {
                    result.Metadata[pair.Key] = pair.Value;
                }
            }
            else if (CaldaVioUtil.StringMatches(caldaVioResp.Message, "Número de pedido ou senha de gerenciamento inválidas.", "Senha de emissao inválida."))
            {
                result.Failure = StartIssueManagedCertificateFailures.WrongPassword;
            }
            else if (CaldaVioUtil.StringMatches(caldaVioResp.Message, "O certificado já se encontra emitido"))
            {
                result.Failure = StartIssueManagedCertificateFailures.CertificateIsAlreadyPersonalized;
            }
            else if (CaldaVioUtil.StringMatches(caldaVioResp.Message, "Este token nao foi autorizado para esta emissao.\nPor favor, entre em contato com a AR responsável pela emissao do seu certificado."))
            {
                result.Failure = StartIssueManagedCertificateFailures.NotPermitted;
            }
            else
            {
                // An unrecognised failure throws rather than returning a result with neither
                // Success nor Failure set.
                throw new Exception($"CaldaVio API returned response code {caldaVioResp.Code} with unknown message: '{caldaVioResp.Message}'");
            }

            return result;
        }

        /// <summary>
        /// Registers keyId under the plain PSC token serial. It then stores partitionId in the
        /// session, because the later steps call fillRequest with setPartitionId.
        /// </summary>
        public async Task SetKeyInfoAsync(CertificateIssuingServiceIssueSession session, Guid partitionId, Guid keyId)
        {
            var sessionObj = CaldaVioSession.Deserialize(session.State);

            var caldaVioReq = fillRequest(sessionObj, new SetKeyPairRequest
            {
                KeyPairId = keyId.ToString()
            });
            await caldaVioClient.SetKeyPairAsync(caldaVioReq);

            sessionObj.PartitionId = partitionId;
            // Writing State back is required; without it CompleteIssueAsync would find PartitionId
            // null.
            session.State = sessionObj.Serialize();
        }

        /// <summary>
        /// Copies only C, O, OU and CN from the stored subject into csrGen.Subject. With no stored
        /// subject the generator is left untouched.
        /// </summary>
        public void CustomizeCsrGeneration(CertificateIssuingServiceIssueSession session, CsrGenerator csrGen)
        {
            var subject = CaldaVioSession.Deserialize(session.State).CsrSubject;
            if (subject == null)
            {
                return;
            }

            var name = new NameModel();
            if (subject.TryGetValue("C", out var c))
            {
                name.Country = c;
            }
            if (subject.TryGetValue("O", out var o))
            {
                name.Organization = o;
            }
            if (subject.TryGetValue("OU", out var ou))
            {
                // The stored subject holds one value per attribute, so OU becomes a one-element
                // array.
                name.OrganizationalUnit = new string[] { ou };
            }
            if (subject.TryGetValue("CN", out var cn))
            {
                name.CommonName = cn;
            }

            csrGen.Subject = NameGenerator.GenerateFromModel(name, NameGeneratorTypePolicies.AllAllowed);
        }

        /// <summary>
        /// Sends the CSR's encoded public key and its hash under CryptoUtil.DefaultDigestAlgorithm,
        /// and returns the agreement as PDF content. It also saves the encoded CSR for
        /// CompleteIssueAsync.
        /// </summary>
        public async Task<CertificateIssuingServiceGetAgreementResult> GetAgreementAsync(CertificateIssuingServiceIssueSession session, Csr csr)
        {
            var sessionObj = CaldaVioSession.Deserialize(session.State);

            var publicKey = csr.SubjectPublicKey.GetEncodedValue();
            var caldaVioReq = fillRequest(sessionObj, new GetTermoRequest
            {
                ChavePublica = publicKey,
                HashChavePublica = CryptoUtil.DefaultDigestAlgorithm.ComputeHash(publicKey)
            });
            var caldaVioResp = await caldaVioClient.GetTermoAsync(caldaVioReq);

            // Saved only after GetTermoAsync returns, so a call that throws leaves session.State
            // unchanged.
            sessionObj.Csr = csr.EncodedValue;
            session.State = sessionObj.Serialize();

            return new CertificateIssuingServiceGetAgreementResult
            {
                ContentType = "application/pdf",
                Content = caldaVioResp.Termo
            };
        }

        /// <summary>
        /// Requests the certificate with the saved CSR and the agreement signature. Both calls here
        /// use the partition serial, so SetKeyInfoAsync must have run first or PartitionId.Value
        /// throws.
        /// </summary>
        public async Task<CertificateIssuingServiceCompleteIssueResult> CompleteIssueAsync(CertificateIssuingServiceIssueSession session, byte[] agreementSignature)
        {
            var sessionObj = CaldaVioSession.Deserialize(session.State);

            var caldaVioReq = fillRequest(sessionObj, new GetCertificateRequest
            {
                Csr = sessionObj.Csr,
                TermoSignature = agreementSignature
            }, setPartitionId: true);
            var caldaVioResp = await caldaVioClient.GetCertificateAsync(caldaVioReq);

            // Reporting success is best effort: any exception is logged as a warning and the
            // certificate is still returned.
            if (options.Value.AutoReportSuccess)
            {
                try
                {
                    var caldaVioStatusReq = fillRequest(sessionObj, new SetCertificateStatusRequest
                    {
                        State = "1" // success
                    }, setPartitionId: true);
                    await caldaVioClient.SetCertificateStatusAsync(caldaVioStatusReq);

                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Failed to inform CaldaVio that the certificate status is OK");
                }
            }

            return new CertificateIssuingServiceCompleteIssueResult
            {
                Certificate = caldaVioResp.Certificate,
                PendingSignature = convertPendingSignature(caldaVioResp.PendingSignatureRequestData),
            };
        }

        /// <summary>
        /// Returns null when CaldaVio sends no pending signature. Each nested part is mapped by a
        /// helper that also turns null into null.
        /// </summary>
        private PendingSignatureModel convertPendingSignature(PendingSignatureRequestData pendingSignature)
        {
            if (pendingSignature == null)
            {
                return null;
            }
            return new PendingSignatureModel
            {
                Name = convertResource(pendingSignature.Name),
                Description = convertResource(pendingSignature.Description),
                ExpirationDate = pendingSignature.ExpirationDate,
                IntroductionText = convertResource(pendingSignature.IntroductionText),
                SuccessMessage = convertResource(pendingSignature.SuccessMessage),
                Details = pendingSignature.DetailsCard?.ConvertAll(convertDetailsField),
                ToSignHash = convertHashToBeSigned(pendingSignature.HashToBeSigned),
                Document = convertDocument(pendingSignature.Document),
            };
        }

        private static PendingSignatureDetailsFieldModel convertDetailsField(PendingSignatureDetailsCardField field)
        {
            if (field == null)
            {
                return null;
            }
            return new PendingSignatureDetailsFieldModel
            {
                Name = convertResource(field.FieldName),
                Value = convertResource(field.FieldValue)
            };
        }

        /// <summary>
        /// The digest algorithm is inferred from the hash length alone through
        /// CryptoUtil.GetDigestAlgorithmByLength and then converted to the API model.
        /// </summary>
        private DigestAlgorithmAndValueModel convertHashToBeSigned(byte[] hashToBeSigned)
        {
            if (hashToBeSigned == null)
            {
                return null;
            }
            return new DigestAlgorithmAndValueModel
            {
                Value = hashToBeSigned,
                Algorithm = modelConverter.ToModel(CryptoUtil.GetDigestAlgorithmByLength(hashToBeSigned.Length))
            };
        }

        private static PendingSignatureDocumentModel convertDocument(PendingSignatureDocument document)
        {
            if (document == null)
            {
                return null;
            }
            return new PendingSignatureDocumentModel
            {
                Content = document.Content,
                ContentType = document.ContentType
            };
        }

        private static LocalizedString convertResource(LocalizableResource resource)
        {
            if (resource == null)
            {
                return null;
            }
            return new LocalizedString
            {
                Default = resource.Default,
                Portuguese = resource.Portuguese,
                English = resource.English,
                Spanish = resource.Spanish
            };
        }

        /// <summary>
        /// Returns the value of the first key that matches under StringMatches and removes that
        /// entry, or returns null when nothing matches.
        /// </summary>
        private string popCertificateInfoIfPresent(Dictionary<string, string> certInfo, string key)
        {
            if (!tryPopCertificateInfo(certInfo, key, out string value))
            {
                return null;
            }
            return value;
        }

        private bool tryPopCertificateInfo(Dictionary<string, string> certInfo, string key, out string value)
        {
            // Keys are compared normalized, so 'Endereço de e-mail' also matches 'ENDEREÇO DE
            // EMAIL'.
            var pair = certInfo.FirstOrDefault(i => CaldaVioUtil.StringMatches(i.Key, key));
            // When nothing matches, FirstOrDefault yields a pair with null key and value.
            // Comparing with default detects that, since a dictionary key is never null.
            if (pair.Equals(default(KeyValuePair<string, string>)))
            {
                value = null;
                return false;
            }
            certInfo.Remove(pair.Key);
            value = pair.Value;
            return true;
        }

        /// <summary>
        /// Copies the order id and both passwords from the session into the request. The token
        /// serial is 'PSC'; with setPartitionId it is 'PSC-' followed by the partition Guid in its
        /// 36-character hyphenated form, and PartitionId must then be set.
        /// </summary>
        private T fillRequest<T>(CaldaVioSession session, T request, bool setPartitionId = false) where T : BaseRequest
        {
            request.CertificateId = session.CertificateId;
            request.ManagementPassword = session.ManagementPassword;
            request.PersonalizationPassword = session.PersonalizationPassword;
            request.TokenSerial = setPartitionId ? $"PSC-{session.PartitionId.Value.ToString()}" : "PSC";
            return request;
        }

        /// <summary>
        /// Returns an international number. For '(11) 98765-4321' the digits '11987654321' have 11
        /// characters, so '+55' is prefixed, giving '+5511987654321'. A number already starting
        /// with '+' is returned as stripped, and any other length only gets '+'.
        /// </summary>
        private string normalizeMobileNumber(string s)
        {
            if (s == null)
            {
                return null;
            }

            // Strip non-digit characters
            s = Regex.Replace(s, @"[^0-9+]", "");

            // If the number already has the country code, do not change it
            if (s.StartsWith("+"))
            {
                return s;
            }

            // Remove leading zeros
            s = Regex.Replace(s, @"^0*", "");

            if (s.Length != DefaultCountryLocalNumberLength)
            {
                return '+' + s;
            }

            // Complete the number, assuming its country is the default
            return '+' + DefaultCountryCode + s;
        }

        /// <summary>
        /// The JSON keys are the short names in the attributes, so renaming a C# property does not
        /// change the stored state. Deserialize needs a string produced by Serialize, or
        /// Convert.FromBase64String throws.
        /// </summary>
        private class CaldaVioSession
        {
            [Newtonsoft.Json.JsonProperty("cid")]
            public string CertificateId { get; set; }

            [Newtonsoft.Json.JsonProperty("mpw")]
            public string ManagementPassword { get; set; }

            [Newtonsoft.Json.JsonProperty("ppw")]
            public string PersonalizationPassword { get; set; }

            [Newtonsoft.Json.JsonProperty("sub")]
            public Dictionary<string, string> CsrSubject { get; set; }

            [Newtonsoft.Json.JsonProperty("csr")]
            public byte[] Csr { get; set; }

            /// <summary>
            /// Null until SetKeyInfoAsync runs; nullable so the earlier states serialize without
            /// it.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("pid")]
            public Guid? PartitionId { get; set; }

            public string Serialize()
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(this)));
            }

            public static CaldaVioSession Deserialize(string s)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CaldaVioSession>(Encoding.UTF8.GetString(Convert.FromBase64String(s)));
            }
        }
    }
}
