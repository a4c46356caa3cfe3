/*
 * Manages the order holder's contact details, the customer account linked to an order, the
 * generation of order dossiers, CNPJ enterprise query checks, order CSV exports and order status
 * transition listings. A contact edit passes through fillContactsAsync, which normalizes phones,
 * validates the data and may strip the alternative contacts. It then goes to
 * updateOrderHolderContactsAsync, which checks email uniqueness, copies the values onto the holder
 * and calls onChangedOrderHolderContactsAsync to invalidate any issue key already generated. The
 * dossier is written to blob storage first, then read back and PAdES-signed under the same id when
 * a seal certificate is configured. CSV exports and transition listings anonymize the confirmation
 * agents before returning.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Classes.Csv;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.SerproClient.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PhoneNumbers;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Entry point for contact edits. A null contacts argument leaves the order untouched, and
        /// setting normalizePhones swaps the caller's object for a normalized copy before any
        /// validation.
        /// </summary>
        private async Task fillContactsAsync(Order order, ContactData contacts, bool normalizePhones = false)
        {
            if (contacts == null) return;

            if (normalizePhones)
            {
                contacts = normalizeContactPhones(contacts);
            }

            // Validation runs before the alternative fields are cleared below, so the flavour
            // checks still see any alternative email and phone the caller sent.
            this.flavourService.ValidateContacts(order, contacts);

            if (this.orderConfig.Value.HolderEmailValidationEnabled)
            {
                //If holder email validation is enabled holder may not define new alternative contact, or else
                //Foolz could use API to bypass the email confirmation requirement
                contacts.AlternativeEmailAddress = null;
                contacts.AlternativePhone = null;
            }

            await updateOrderHolderContactsAsync(order, contacts);
        }

        /// <summary>
        /// Its caller has already returned on null contacts. A fresh ContactData is built so that
        /// the nulling of alternative fields in fillContactsAsync lands on the copy, not on the
        /// caller's instance.
        /// </summary>
        private ContactData normalizeContactPhones(ContactData contact)
        {
            var normalizedContact = new ContactData { EmailAddress = contact?.EmailAddress, AlternativeEmailAddress  = contact?.AlternativeEmailAddress };

            normalizedContact.Phone = contact.Phone?.NormalizePhone();
            normalizedContact.AlternativePhone = contact.AlternativePhone?.NormalizePhone();

            return normalizedContact;
        }

        /// <summary>
        /// The order of checks matters. The no-change test comes first, so resending identical data
        /// to an issued or pending order returns silently instead of throwing.
        /// </summary>
        private async Task updateOrderHolderContactsAsync(Order order, ContactData contact)
        {
            var emailChanged = order.Holder.EmailAddress != contact.EmailAddress;

            if (
                !emailChanged
                && order.Holder.AlternativeEmailAddress == contact.AlternativeEmailAddress
                && order.Holder.Phone == contact.Phone
                && order.Holder.AlternativePhone == contact.AlternativePhone
            )
            {
                return;
            }

            // Only a change of the main email is blocked once verified. Alternative email and
            // phone changes still pass this check.
            if (emailChanged && order.Holder.EmailAddressVerified)
            {
                throw new ApiException(ErrorCodes.EmailAlreadyValidatedCannotChange, "Can't change email address that is already verified");
            }

            if (order.AmpliaCertificateId != null)
            {
                //Validação redundante, mas deve acontecer; testar ApiOrdersHolderEditTests.EditOrderHolder_Fail_OrderAlreadyIssued 
                throw new ApiException(ErrorCodes.CantEditOrderSituationIssued, "Order already is issued and thus cannot update holder contact info");
            }

            // WasEverPending is nullable here, and only an explicit true blocks the edit. A null
            // value is treated like false.
            if (order.WasEverPending == true)
            {
                throw new ApiException(ErrorCodes.CantEditOrderSituationIssued, "Cannot update order holder contact info when pending");
            }

            // The uniqueness check runs before any holder field is assigned, so a thrown exception
            // leaves the holder unchanged.
            await ensureOnlyOneIdentifierPerEmailIfEnabledAsync(order.Holder, contact);

            order.Holder.EmailAddress = contact.EmailAddress;
            order.Holder.AlternativeEmailAddress = contact.AlternativeEmailAddress;
            order.Holder.Phone = contact.Phone;
            order.Holder.AlternativePhone = contact.AlternativePhone;

            // Runs only after all four fields are copied, and only when at least one of them
            // differed.
            await onChangedOrderHolderContactsAsync(order);
        }

        /// <summary>
        /// Applies only when the setting is enabled and the holder is a BrazilHolder. Phone-only
        /// edits return at the third guard without querying other identifiers.
        /// </summary>
        private async Task ensureOnlyOneIdentifierPerEmailIfEnabledAsync(Holder holder, ContactData contact)
        {
            if (this.appConfig.Value.EnableOneIdentifierPerEmail == false) return;
            if (!(holder is BrazilHolder)) return;
            if (holder.EmailAddress == contact.EmailAddress && holder.AlternativeEmailAddress == contact.AlternativeEmailAddress) return;

            (var email1MatchesEmailOfOtherIdentifier, var email2MatchesEmailOfOtherIdentifier) = await this.identifierEmailAddressService.GetEmailMatchesAsync(
                contact.EmailAddress.DbNormalizeEmail(),
                contact.AlternativeEmailAddress.DbNormalizeEmail(),
                holder.Identifier
            );

            // Both addresses are normalized with DbNormalizeEmail before lookup, and the holder's
            // own identifier is passed in so that its existing emails are not counted as matches.
            if (!email1MatchesEmailOfOtherIdentifier && !email2MatchesEmailOfOtherIdentifier) return;

            // The combined case is tested first so it gets its own error code. With only the main
            // email matching, the next branch throws instead.
            if (email1MatchesEmailOfOtherIdentifier && email2MatchesEmailOfOtherIdentifier)
            {
                throw new ApiException(ErrorCodes.EmailAndAlternativeEmailAreAlreadyInUseForAnotherPerson, "Email address and alternative email address are already in use for another person");
            }

            if (email1MatchesEmailOfOtherIdentifier)
            {
                throw new ApiException(ErrorCodes.EmailAddressIsAlreadyInUseForAnotherPerson, "Email address is already in use for another person");
            }

            if (email2MatchesEmailOfOtherIdentifier) //Neste caso, email1 não coincide, pois caso contrário a exception anterior teria sido lançada
            {
                throw new ApiException(ErrorCodes.AlternativeEmailAddressIsAlreadyInUseForAnotherPerson, "Alternative email address is already in use for another person");
            }
        }

        /// <summary>
        /// Has an effect only when a resend issue key exists. The key is cleared and an event is
        /// logged, and completed validation steps are reset only if any were recorded.
        /// </summary>
        private async Task onChangedOrderHolderContactsAsync(Order order)
        {
            if (order.ProtectedIssueKey2 != null)
            {
                order.ProtectedIssueKey2 = null;
                this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.ResendIssueKeyInvalidatedByEdit, order);

                //Ajustamos os passos de validação apenas se já tinha sido gerado uma chave para o titular resgatar o certificado.
                //Do contrário não há nada que precisa ser redefinido dado que até aqui todos os passos são executados pelo próprio agente
                if (order.CompletedValidationSteps != null)
                {
                    // Removes the holder documents, holder data, document analysis and
                    // videoconference steps, so those validations must be done again for the
                    // edited contacts.
                    order.RemoveCompletedValidationSteps([OrderValidationSteps.HolderDocuments, OrderValidationSteps.HolderData, OrderValidationSteps.NorletraDocumentAnalysis, OrderValidationSteps.VideoconferenceEvaluation]);
                    if (order is BrazilOrder bo)
                    {
                        await this.ResetNorletraPSBioStatusAsync(bo, true, false); //A tentativa mais recente não tem mais validade porque metadado pode mudar no certificado emitido (e-mail, e-mail alternativo, celular, etc), mas logs continuam podendo ser usados para o dossiê
                    }
                }
            }
        }

        /// <summary>
        /// A null id clears the order's customer account. A given id must point to an account that
        /// is enabled and belongs to the same certification authority as the order's registration
        /// authority.
        /// </summary>
        private async Task fillCustomerAccountAsync(Order order, Guid? customerAccountId)
        {
            CustomerAccount customerAccount = null;

            if (customerAccountId.HasValue)
            {
                customerAccount = await this.customerAccountRepository.SelectRequiredByIdAsync(customerAccountId.Value);

                if (customerAccount.IsDisabled)
                {
                    throw new ApiException(ErrorCodes.DisabledObject, $"Customer account {customerAccount.Id} is disabled");
                }

                if (customerAccount.CertificationAuthorityId != order.RegistrationAuthority.CertificationAuthorityId)
                {
                    throw new ApiException(ErrorCodes.CertificationAuthoritiesDontMatch, $"Certification authority mismatch. Customer account {customerAccount.Id} has different certification authority from order {order.Id}");
                }
            }

            order.CustomerAccount = customerAccount;
        }

        /// <summary>
        /// Comparing ids first means a request naming the current account, including null to null,
        /// logs no event and does not save the order.
        /// </summary>
        public async Task EditCustomerAccountAsync(Order order, EditCustomerAccountRequest request)
        {
            if (order.CustomerAccountId == request.CustomerAccountId) return;

            // The description is captured before fillCustomerAccountAsync replaces the account.
            // Example event text: "Acme (1f...) ⇒ (null)" when the account is removed.
            var detailsFrom = this.getCustomerAccountDescription(order.CustomerAccount);

            await this.fillCustomerAccountAsync(order, request.CustomerAccountId);

            var detailsTo = this.getCustomerAccountDescription(order.CustomerAccount);

            this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.EditedCustomerAccount, order, detailsFrom + " ⇒ " + detailsTo);
            // The order is saved only after the event is queued. If fillCustomerAccountAsync
            // throws, neither the event nor the save happens.
            await this.UpdateAndSaveOrderAsync(order);
        }

        

        private string getCustomerAccountDescription(CustomerAccount customerAccount)
        {
            if (customerAccount is null)
                return "(null)";

            return $"{customerAccount.Name} ({customerAccount.Id})";
        }

        /// <summary>
        /// Every call creates a new dossier id, so each generation produces a separate blob. The
        /// returned id is the same whether or not the seal signing step runs.
        /// </summary>
        private async Task<Guid> generateDossierSignedWithSealCertificateIfConfiguredAsync(Order order, List<HolderFile> recentlyUploadedHolderFiles = null)
        {
            var dossierId = Guid.NewGuid();
            //Efetua primeiro a geração do dossiê para depois fazer o PAdES
            using (CultureInfoExtensions.CreateContext(generalConfig.Value.GetDefaultCultureInfo()))
            {
                // The write stream is disposed before the read below, so the signer reads the
                // finished PDF and not a partly written one.
                using (var dossierStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.OrderDossier, dossierId))
                {
                    await this.documentGenerator.GenerateDossierAsync(order, dossierStream, recentlyUploadedHolderFiles);
                }
            }

            //Por enquanto a geração de dossiê com PAdES é opcional, configurado no appsettings.json
            if (sealCertificateConfig.Value.Certificate != null) //O nome foi mantido por compatibilidade temporária com configuração do ambiente de homologação
            {
                // Whether signing happens depends only on a certificate being present in the seal
                // configuration.
                var sealCert = PKCertificate.Decode(sealCertificateConfig.Value.Certificate);

                byte[] signature;
                using (var dossierStream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderDossier, dossierId))
                {
                    signature = this.signPdfWithSealCertificate(dossierStream, sealCert);
                }

                // The signer's output is stored under the same folder and id as the unsigned
                // dossier.
                await blobStorage.PutAsync(BlobStorageFolders.OrderDossier, dossierId, signature);
            }

            return dossierId;
        }

        /// <summary>
        /// The seal private key is unprotected through the data protection provider on each call,
        /// using the seal-key purpose, and is not kept in a field. The signer needs its certificate
        /// and PDF set before ComputeSignature, and GetPadesSignature comes last.
        /// </summary>
        private byte[] signPdfWithSealCertificate(Stream stream, PKCertificate sealCert)
        {
            var sealKey = PrivateKey.Decode(this.dataProtectionProvider.CreateProtector(DataProtectionPurposes.SealCertificateKeyProtection).Unprotect(sealCertificateConfig.Value.ProtectedKey));
            var signingCert = new PKCertificateWithKey(sealCert, sealKey);

            var padesSigner = this.startPades();
            padesSigner.SetSigningCertificate(signingCert);
            padesSigner.SetPdfToSign(stream);
            padesSigner.ComputeSignature();

            return padesSigner.GetPadesSignature();
        }

        /// <summary>
        /// Narrows to BrazilOrder or throws InvalidDocumentType, for operations that only work on
        /// Brazilian orders.
        /// </summary>
        private BrazilOrder ensureBrazilOrder(Order order)
        {
            if (order is BrazilOrder brOrder) return brOrder;
            throw new ApiException(ErrorCodes.InvalidDocumentType, $"Only {typeof(BrazilOrder)} is supported");
        }

        /// <summary>
        /// Realiza a consulta na API Serpro endpoint ConsultaCNPJPJ e retorna o resultado adaptado para ser retornado ao controlador de API de orders da AR.<br/>
        /// O Telefone e o Email vem no response mas de forma simplificada: página 4 tópico 3.2.2 do user manual da API.
        /// Se existir pelo menos um email o objeto vai vir preenchido, assim como o telefone.
        ///
        /// Por exemplo:
        /// "contato": {
        ///     "email": "usuario@exemplo.com.br",
        ///     "complemento": "NOME EMPRESARIAL: EXEMPLO INFORMATICA LTDA CPF: 11111111111",
        ///     "origem": "RENAV"
        /// }
        /// </summary>
        public async Task<QueryCnpjEnterpriseResponse> QueryCnpjEnterpriseAsync(User user, Order order)
        {
            // Editability is checked before the external query, so an order that cannot be edited
            // makes no query call.
            EnsureOrderDataIsEditable(order);

            // Only the response is returned. The second element of the tuple is discarded here.
            var (response, _) = await this.executeCnpjEnterpriseQueryAsync(order, user);

            return response;
        }

        /// <summary>
        /// Returns null when the result is acceptable. A missing result gives NotFound. When
        /// partners are listed, the holder's identifier must equal one partner's CPF, so with
        /// partners A and B and a holder matching neither, PersonNotPartner is returned. A null or
        /// empty partner list skips this check.
        /// </summary>
        private QueryCnpjEnterpriseFailures? checkCnpjEnterpriseQueryResult(CnpjEnterpriseV2Result result, BrazilOrder order)
        {
            if (result == null) return QueryCnpjEnterpriseFailures.NotFound;

            if (result.Socios?.Any() == true)
            {
                var soc = result.Socios.Where(s => s.CPF == order.Holder.Identifier).FirstOrDefault();

                if (soc == null)
                {
                    return QueryCnpjEnterpriseFailures.PersonNotPartner;
                }
            }

            return null; // Validações passaram. O cnpj é válido para registros
        }

        /// <summary>
        /// True when the partner list is null, or when no partner has both a legal representative
        /// and a non-empty CPF.
        /// </summary>
        private static bool hasEmptyCorporateStructure(CnpjEnterpriseV2Result result)
        {
            return result.Socios == null || !result.Socios.Any(s => s.RepresentanteLegal != null && !string.IsNullOrEmpty(s.CPF));
        }
        
        private static bool isOrganizationActive(CnpjEnterpriseV2Result result)
        {
            // A missing registration status compares as not equal, so the organization counts as
            // inactive.
            return result.SituacaoCadastral?.Codigo == TiposSituacaoCadastral.Ativa;
        }


        /// <summary>
        /// Exports the repository's full export list for the authority. ExportListSelfAsync differs
        /// only in the repository query it uses.
        /// </summary>
        public async Task<string> ExportListAsync(OrderListParameters searchParams, Authority authority)
        {
            var orders = await this.orderRepository.ListExportAllAsync(searchParams, authority);

            return await this.exportListAsync(orders);
        }

        /// <summary>
        /// Exporta a lista de ordens para o próprio agente
        /// </summary>
        public async Task<string> ExportListSelfAsync(OrderListParameters searchParams, Authority authority)
        {
            var orders = await this.orderRepository.ListExportAllSelfAsync(searchParams, authority);

            return await this.exportListAsync(orders);
        }

        private async Task<string> exportListAsync(IEnumerable<Order> orders)
        {
            // The anonymized agent ids are fetched once for the whole list, not once per order.
            var anonymizedAgentIds = await this.eventAnonymizationService.GetAnonymizedAgentIdsAsync(orders.Select(o => o.ConfirmationAgentId));

            // LINQ Select is deferred, so this projection runs when the report service enumerates
            // the models.
            var ordersCsvModel = orders.Select(o => {
                var ret = this.mc.ToCsvModel(o, this.requestContext.TimeZone);
                
                // Orders without a confirmation agent skip this block. Anonymized agents lose
                // their id and have their name and identifier replaced by the report's placeholder
                // value.
                if (o.ConfirmationAgentId.HasValue && anonymizedAgentIds.Contains(o.ConfirmationAgentId.Value))
                {
                    ret.ConfirmationAgentId = null;
                    ret.ConfirmationAgentName = this.reportsService.AnonymizedCsvValue;
                    ret.ConfirmationAgentIdentifier = this.reportsService.AnonymizedCsvValue;
                }

                return ret;
            });

            return await this.reportsService.ExportCsvReportAsync(ordersCsvModel, this.fileNames.RequestValue.OrderExport);
        }

        /// <summary>
        /// List order status transitions for all orders that the agent was confirmation agent.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitionsByAgentAsync(OrderStatusTransitionSearchParams searchParams)
        {
            // Filters by the agent of the current request, not by an agent passed in as a
            // parameter.
            var response = await orderRepository.ListPaginatedOrderStatusTransitionsByAgentAsync(requestContext.Agent.Id, searchParams);
            // The page's items go through confirmation agent anonymization before the response is
            // returned, as in ListOrderStatusTransitionsAsync.
            await eventAnonymizationService.AnonymizeConfirmationAgentsAsync(response.Items);
            return response;
        }

        /// <summary>
        /// List order status transitions of an order.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitionsAsync(Order order, PaginatedSearchParams searchParams)
        {
            var response = await orderRepository.ListPaginatedOrderStatusTransitionsAsync(order, searchParams);
            await eventAnonymizationService.AnonymizeConfirmationAgentsAsync(response.Items);
            return response;
        }
    }
}
