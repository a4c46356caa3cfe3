/*
 * Describes a user for reporting. Root roles are exposed as a list in code and held as one integer
 * of flags.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Classes.Dto
{
    public sealed record UserReportDto : IUserDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Identifier { get; set; }
        public IEnumerable<Entities.Identifier> Identifiers { get; set; }

        public string Phone { get; set; }
        public NotificationLanguage? NotificationLanguage { get; set; }

        /// <summary>
        /// NotMapped keeps the list out of entity mapping, and RootRoleFlags carries the same data
        /// instead.
        /// </summary>
        [NotMapped]
        public IEnumerable<RootRoles> RootRoles { get; set; }

        /// <summary>
        /// The getter packs RootRoles into flags through EnumFlags. The setter rebuilds the list,
        /// so writing the integer replaces RootRoles.
        /// </summary>
        public int RootRoleFlags { get => EnumFlags.ToFlags(RootRoles); set => RootRoles = EnumFlags.ToList<RootRoles>(value); }
    }
}
