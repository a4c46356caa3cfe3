/*
 * Closes the engine user data type over this API's authorization data and role types. It adds an
 * identifier, birth date, alternative email, phone and alternative phone.
 */
using Melsano.AmpliaRegNg.Api.Authorization;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UserData : Spa.Api.Users.EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {
        public string Identifier { get; set; }

        public DateTime? BirthDate { get; set; }

        public string AlternativeEmailAddress{ get; set; }

        public string Phone { get; set; }

        public string AlternativePhone{ get; set; }
    }
}
