/*
 * Grants one agent roles on one folder. Both the folder-level and the subscription-level roles are
 * stored as integer bit flags, which EnumFlags builds from unmapped role lists.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

#nullable disable
public class FolderAccess
{

    public Guid Id { get; set; }

    [NotMapped]
    public IEnumerable<Roles> FolderRoles { get; set; }

    /// <summary>
    /// The column is recomputed from FolderRoles on each read, and writing a flag value replaces
    /// FolderRoles with the decoded list. Because FolderRoles is unmapped, edits to the list reach
    /// the database only through this getter.
    /// </summary>
    [Required]
    public int FolderRoleFlags
    {
        get => EnumFlags.ToFlags(FolderRoles);
        set => FolderRoles = EnumFlags.ToList<Roles>(value);
    }

    [NotMapped]
    public IEnumerable<Roles> SubscriptionRoles { get; set; }

    /// <summary>
    /// Uses the same conversion as FolderRoleFlags, applied to SubscriptionRoles.
    /// </summary>
    [Required]
    public int SubscriptionRoleFlags
    {
        get => EnumFlags.ToFlags(SubscriptionRoles);
        set => SubscriptionRoles = EnumFlags.ToList<Roles>(value);
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    public DateTime UpdateDateUtc
    {
        get => UpdateDate.UtcDateTime;
        set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    public Guid AgentId { get; set; }

    public Agent Agent { get; set; }

    public Guid FolderId { get; set; }

    public Folder Folder { get; set; }

}
#nullable restore
