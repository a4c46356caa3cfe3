using Melsano.AmpliaRegNg.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    /// <summary>
    /// Fields shared by user create and update requests.
    /// </summary>
    public abstract class BaseUserRequest
    {
        /// <example>João da Silva</example>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// BirthDate is required only under the Brazil flavour and is otherwise optional.
        /// </summary>
        [BirthDate]
        [RequiredForFlavour(Flavours.Brazil)]
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// Optional, and available only to Admin.
        /// </summary>
        /// <remarks>
        /// If null:
        ///   - Performs no update on this field when calling PUT /users/me;
        ///   - Sets this field to the default value (Issuer) when calling POST /users (to create a new user);
        ///   - Sets this field to the default value (Issuer) when calling PUT /users/{id} (to update an existing user).
        /// If not null:
        ///   - Updates this field when calling PUT /users/me;
        ///   - Adds the specified RootRoles to the user's roles when calling POST /users (to create a new user);
        ///   - Sets the specified RootRoles as the user's roles when calling PUT /users/{id} (to update an existing user).
        /// </remarks>
        public List<RootRoles> RootRoles { get; set; }
    }
}
