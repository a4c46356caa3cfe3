/*
 * Builds a flat sign-rule description from one of two sources and copies the same fields from
 * each. The first source is an incoming flow-action create request. The second is a stored
 * SignRule entity. The request path turns nullable flags into false and derives a
 * certificate-holder requirement when none is given. The entity path turns each rule user into a
 * participant model through the supplied ModelConverter.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SignRuleDto
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public int NumberRequiredSignatures { get; set; }
        public List<ParticipantUserModel> SignRuleUsers { get; set; }
        public bool AllowElectronicSignature { get; set; }
        public bool AllowTelrivikSignature { get; set; }
        public CertificateTypes? RequiredCertificateType { get; set; }
        public CertificateHolderTypes? RequiredCertificateHolderType { get; set; }
        public string RequiredCompanyIdentifier { get; set; }

        public SignRuleDto(FlowActionCreateModel flowAction)
        {
            this.Name = flowAction.RuleName;
            this.Title = flowAction.Title;
            // NumberRequiredActions.Value throws InvalidOperationException when the request leaves
            // it null, so callers must fill it before building this object.
            this.NumberRequiredSignatures = flowAction.NumberRequiredActions.Value;
            // The request's list reference is assigned as-is, so later changes made through either
            // object are seen by both.
            this.SignRuleUsers = flowAction.RuleUsers;
            this.AllowElectronicSignature = flowAction.AllowElectronicSignature.GetValueOrDefault();
            this.AllowTelrivikSignature = flowAction.AllowTelrivikSignature.GetValueOrDefault();
            this.RequiredCertificateType = flowAction.RequiredCertificateTypeToSign;
            // An explicit holder type wins. Without one, RequireCompanyCertificate set to true
            // yields ApenasPessoaJuridica, and false or null yields no requirement. For example, a
            // null holder type with RequireCompanyCertificate true gives ApenasPessoaJuridica.
            this.RequiredCertificateHolderType = flowAction.RequiredCertificateHolderTypeToSign ?? ((flowAction.RequireCompanyCertificate.GetValueOrDefault()) ? (CertificateHolderTypes?)CertificateHolderTypes.ApenasPessoaJuridica : null);
            this.RequiredCompanyIdentifier = flowAction.RequiredCompanyIdentifier;
        }

        public SignRuleDto(Entities.SignRule rule, ModelConverter mc)
        {
            this.Name = rule.RuleName;
            this.Title = rule.Title;
            this.NumberRequiredSignatures = rule.NumberRequiredSignatures;
            // Each rule user is converted with its own user, email address and identifier type.
            // ConvertAll needs SignRuleUsers to be loaded, because a null list throws here.
            this.SignRuleUsers = rule.SignRuleUsers.ConvertAll(sru => mc.ToParticipantUserModel(sru.User, sru.EmailAddress, identifierType: sru.IdentifierType));
            this.AllowElectronicSignature = rule.AllowElectronicSignature;
            this.AllowTelrivikSignature = rule.AllowTelrivikSignature;
            this.RequiredCertificateType = rule.RequiredCertificateType;
            this.RequiredCertificateHolderType = rule.RequiredCertificateHolderType;
            this.RequiredCompanyIdentifier = rule.RequiredCompanyIdentifier;
        }
    }
}
