/*
 * A named folder within one subscription that can nest under a parent folder. It holds documents
 * and per-agent access entries, and its dates are persisted as UTC columns.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class Folder
{
    public Guid Id { get; set; }

    [Required, MaxLength(200)]
    public string Name { get; set; }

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

    public Guid SubscriptionId { get; set; }

    public Subscription Subscription { get; set; }

    public List<FolderAccess> FolderAccesses { get; set; }

    public List<Document> Documents { get; set; }

    public Guid? ParentFolderId { get; set; }

    public Folder ParentFolder { get; set; }

    public ICollection<Folder> Children { get; set; }

    /// <summary>
    /// A new specifier is built from SubscriptionId on every read.
    /// </summary>
    public SubscriptionSpecifier SubscriptionSpecifier => new(SubscriptionId);

    /// <summary>
    /// The access and document lists start empty so that callers can add to them on a new folder;
    /// Children stays null until it is loaded or set.
    /// </summary>
    public Folder()
    {
        FolderAccesses = new List<FolderAccess>();
        Documents = new List<Document>();
    }

    /// <summary>
    /// Builds a partial folder from loose query values. A null id yields null instead of a folder,
    /// and only Id, Name and ParentFolderId are set, leaving the dates and navigations at their
    /// defaults.
    /// </summary>
    public static Folder FromQuery(Guid? id, string name, Guid? parentFolderId) =>
        !id.HasValue ? null : new Folder { Id = id.Value, Name = name, ParentFolderId = parentFolderId };
}
