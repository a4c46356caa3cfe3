using Melsano.Spa.Api.Users;
using Melsano.Signer.Api.Authorization;
using System;
using Melsano.DataAnnotations;
using Melsano.Signer.Api.Attributes;
using System.Collections.Generic;
using Melsano.Signer.Api.Files;

namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Engine user data extended with participant identifiers, phone and the creating subscription.
    /// </summary>
    public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {

        public IdentifierTypes? IdentifierType { get; set; }

        public string Identifier { get; set; }

        public string Phone { get; set; }

        public Guid? CreatedBySubscriptionId { get; set; }

    }

    /// <summary>
    /// User as returned by the API, with participant identifiers.
    /// </summary>
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {


        /// <summary>
        /// Identificador do participante (cpf ou cnpj).
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Telefones do participante.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Usado para associar o usuário à uma assinatura quando por exemplo é criado através de uma requisição de sessão com certificado.
        /// </summary>
        public Guid? CreatedBySubscriptionId { get; set; }

        /// <summary>
        /// Collection of the participant identifiers
        /// </summary>
        public IEnumerable<UserIdentifierModel> Identifiers { get; set; }
    }


    /// <summary>
    /// One identifier attached to a user.
    /// </summary>
    public class UserIdentifierModel
    {
        public Guid? Id { get; set; }
        public bool IsGrant { get; set; }
        public IdentifierTypes Type { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Member-wise copy; every member is a value type or a string, so the clone shares no
        /// mutable state with the original.
        /// </summary>
        public UserIdentifierModel Clone()
        {
            return new UserIdentifierModel
            {
                Id = Id,
                Type = Type,
                Value = Value,
                IsGrant = IsGrant
            };
        }

    }

    public class UserDisplayModel
    {
        /// <summary>
        /// Id do participante.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Nome do participante.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// E-mail do participante.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Telefone do participante.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Identificador do participante (cpf ou cnpj).
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Null when the permission does not apply or is unknown.
        /// </summary>
        public bool? CanViewPrivateAttachments { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }

        /// <summary>
        /// Full identifier list, next to the single Identifier string.
        /// </summary>
        public List<UserIdentifierModel> Identifiers { get; set; }
    }

    /// <summary>
    /// Update request for a participant; Email must pass the Email check.
    /// </summary>
    public class UserUpdateRequest : IUserBasicInformation
    {
        /// <summary>
        /// Nome do participante
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identificador do participante (cpf ou cnpj). Utilize somente dígitos sem pontos e hífens ou traços.
        /// <para>Exemplos: cpf "00100200300" cnpj "12345678123456"</para>
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Tipo do identificador utilizado
        /// </summary>
        public IdentifierTypes? IdentifierType { get; set; }

        /// <summary>
        /// E-mail do participante
        /// </summary>
        [Email]
        public string Email { get; set; }
    }

    /// <summary>
    /// Search filter for users; every criterion is optional.
    /// </summary>
    public class UserQueryFilter
    {
        /// <summary>
        /// Nome do participante
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Email do usuario
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Identificador do participante (cpf ou cnpj). Utilize somente dígitos sem pontos e hífens ou traços.
        /// <para>Exemplos: cpf "00100200300" cnpj "12345678123456"</para>
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Optional organisation to limit the search to.
        /// </summary>
        public Guid? OrganizationSelectedId { get; set; }
    }
}
