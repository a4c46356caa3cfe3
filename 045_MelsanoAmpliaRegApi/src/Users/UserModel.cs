using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Users
{
    /// <summary>
    /// Modelo de usuário que retorna para o consumidor da API
    /// </summary>
    public class UserModel<TSubscriptionAccessModel, TRootRoles> : IEquatable<UserModel<TSubscriptionAccessModel, TRootRoles>>
    {
        /// <summary>
        /// Identificador único gerado pela Spa
        /// </summary>
        public Guid? Id { get; set; }
        
        /// <summary>
        /// Identificador da conta clone no sistema cliente
        /// </summary>
        public Guid? ParentId { get; set; }
        
        /// <summary>
        /// Identificador único do usuário no servidor de autenticação (Subject)
        /// </summary>
        public string Subject { get; set; }
        
        /// <summary>
        /// Nome do usuário
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Endereço de e-mail
        /// </summary>
        public string EmailAddress { get; set; }
        
        /// <summary>
        /// CPF
        /// </summary>
        public string Cpf { get; set; }
        
        public bool ExternalValidator { get; set; }

        /// <summary>
        /// RootRoles is typed. ParentRootRoles stays as strings, so values outside TRootRoles still
        /// deserialize.
        /// </summary>
        public IEnumerable<TRootRoles> RootRoles { get; set; }
        public IEnumerable<string> ParentRootRoles { get; set; }
        
        /// <summary>
        /// Conjunto de permissões que este usuário possui
        /// </summary>
        public List<TSubscriptionAccessModel> Subscriptions { get; set; }

        /// <summary>
        /// Equality rests on Subject alone. Two models with the same Subject are equal even if Id,
        /// roles or other fields differ.
        /// </summary>
        public bool Equals(UserModel<TSubscriptionAccessModel, TRootRoles> other)
        {
            return Subject == other.Subject;
        }

        public override bool Equals(object obj)
        {
            return obj is UserModel<TSubscriptionAccessModel, TRootRoles> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Subject?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Closed form binding the access model and RootRoles types used across the API.
    /// </summary>
    public class UserModel : UserModel<Authorization.SubscriptionAccessModel, RootRoles>
    {
    }
}
