/*
 * Carries one signing rule (its name, title, required signature count, participants and
 * certificate constraints), built either from an API create model or from a stored SignRule
 * entity. Both constructors fill the same properties, so code reading the DTO need not know which
 * source it came from.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using System.Collections.Generic;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;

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
            Name = flowAction.RuleName;
            Title = flowAction.Title;
            // NumberRequiredActions must have a value here, because calling Value on a null
            // nullable throws InvalidOperationException.
            NumberRequiredSignatures = flowAction.NumberRequiredActions.Value;
            // Assigns the model's list reference itself, so later changes to either list show in
            // both.
            SignRuleUsers = flowAction.RuleUsers;
            AllowElectronicSignature = flowAction.AllowElectronicSignature.GetValueOrDefault();
            AllowTelrivikSignature = flowAction.AllowTelrivikSignature.GetValueOrDefault();
            RequiredCertificateType = flowAction.RequiredCertificateTypeToSign;

            var requiredCertificateHolderTypeToSign = flowAction.RequiredCertificateHolderTypeToSign;

            // An explicit holder type wins. Otherwise RequireCompanyCertificate true yields
            // Company, and false or null yields no requirement. For example, (null, true) gives
            // Company and (null, null) gives null.
            RequiredCertificateHolderType =
                requiredCertificateHolderTypeToSign
                ?? (flowAction.RequireCompanyCertificate.GetValueOrDefault() ? CertificateHolderTypes.Company : null);

            RequiredCompanyIdentifier = flowAction.RequiredCompanyIdentifier;
        }

        public SignRuleDto(SignRule rule, ModelConverter mc)
        {
            Name = rule.RuleName;
            Title = rule.Title;
            NumberRequiredSignatures = rule.NumberRequiredSignatures;
            // Builds a new list of participant models, passing each rule user's email and
            // identifier type to the converter.
            SignRuleUsers = rule.SignRuleUsers
                .ConvertAll(sru => mc.ToParticipantUserModel(sru.User, sru.EmailAddress, identifierType: sru.IdentifierType));
            AllowElectronicSignature = rule.AllowElectronicSignature;
            AllowTelrivikSignature = rule.AllowTelrivikSignature;
            RequiredCertificateType = rule.RequiredCertificateType;
            RequiredCertificateHolderType = rule.RequiredCertificateHolderType;
            RequiredCompanyIdentifier = rule.RequiredCompanyIdentifier;
        }
    }
}
