/*
 * Configures the site's entity model on top of the engine's. It adds a soft-delete query filter
 * for subscription contacts and shared columns for the signer and approver types that live in one
 * table. It also sets the foreign keys, navigations and delete behaviors between entities, mostly
 * by entity type name and navigation name strings, with the last few as typed lambdas.
 * Relationships given no OnDelete keep EF Core's default for their foreign key's requiredness.
 */
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// The relationships of the site's model, as the migrations' last full model (DocumentBatches.Designer.cs)
/// states them, kept where both sides still exist; the rest follows EF Core's conventions.
/// </summary>
public abstract partial class AppDbContext
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Applies the engine context's configuration first, so the site's calls below refine it. A
        // later call on the same property or relationship takes precedence.
        base.OnModelCreating(modelBuilder);

        // A deleted organization contact keeps its row; it drops out of every query unless the query ignores filters
        // (as the repository does when asked to include deleted ones).
        modelBuilder.Entity<SubscriptionContact>().HasQueryFilter(c => !c.IsDeleted);

        // Signers and approvers share the FlowActions table: their operator and identifier columns are one column each.
        modelBuilder.Entity<Signer>().Property(s => s.OperatorEmail).HasColumnName("OperatorEmail");
        // Must keep the same name as the Signer mapping above, since changing either name alone
        // would give the two types separate columns.
        modelBuilder.Entity<Approver>().Property(a => a.OperatorEmail).HasColumnName("OperatorEmail");
        // IdentifierNotInformed is shared the same way, so its two lines must change together.
        modelBuilder.Entity<Signer>().Property(s => s.IdentifierNotInformed).HasColumnName("IdentifierNotInformed");
        modelBuilder.Entity<Approver>().Property(a => a.IdentifierNotInformed).HasColumnName("IdentifierNotInformed");

        // Restrict makes deleting an agent fail while any document still names it as creator.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Document").HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy").WithMany("CreatedDocuments").HasForeignKey("CreatedById").OnDelete(DeleteBehavior.Restrict);
        // No OnDelete here, so EF Core's default for this foreign key's requiredness decides what
        // happens to documents when their folder is deleted.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Document").HasOne("Melsano.Signer.Site.Entities.Folder", "Folder").WithMany("Documents").HasForeignKey("FolderId");
        // One-to-one with the key on Document. Deleting a SignedDocument deletes the document row
        // pointing at it, and that delete then cascades to the document's own dependents.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Document").HasOne("Melsano.Signer.Site.Entities.SignedDocument", "SignedDocument").WithOne("Document").HasForeignKey("Melsano.Signer.Site.Entities.Document", "SignedDocumentId").OnDelete(DeleteBehavior.Cascade);
        // Restrict keeps a subscription from being deleted while it still owns documents.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Document").HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription").WithMany("Documents").HasForeignKey("SubscriptionId").OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentBatch").HasOne("Melsano.Signer.Site.Entities.Agent", "Agent").WithMany().HasForeignKey("AgentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile").HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy").WithMany().HasForeignKey("CreatedById").OnDelete(DeleteBehavior.Cascade);
        // Deleting a document removes its files, marks, participant rows, flow actions, observers,
        // transactions and XmlNamespace through the Cascade rules on those relationships.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("Files").HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("DocumentMarks").HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        // Marks may also point at a flow action or a sign rule user. These links use EF Core's
        // default delete behavior.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark").HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction").WithMany("DocumentMarks").HasForeignKey("FlowActionId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark").HasOne("Melsano.Signer.Site.Entities.SignRuleUser", "SignRuleUser").WithMany().HasForeignKey("SignRuleUserId");
        // A participant row may point at an approver, a signer or a sign rule. WithMany() without
        // an argument means those principals declare no collection back to the rows.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser").HasOne("Melsano.Signer.Site.Entities.Approver", "Approver").WithMany().HasForeignKey("ApproverId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("DocumentUsers").HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser").HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule").WithMany().HasForeignKey("SignRuleId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser").HasOne("Melsano.Signer.Site.Entities.Signer", "Signer").WithMany().HasForeignKey("SignerId");
        // Restrict on the user side: a user cannot be deleted while participant rows still
        // reference it, while deleting the document removes those rows.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("DocumentUsers").HasForeignKey("UserId").OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode").HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction").WithMany().HasForeignKey("FlowActionId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany().HasForeignKey("UserId").OnDelete(DeleteBehavior.Restrict);
        // Flow actions cascade from their document, and authentication codes and XadesOptions
        // cascade from the flow action, so one document delete clears the whole chain.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("FlowActions").HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        // Self-reference: a folder may have a parent folder but declares no children collection,
        // and the delete behavior follows EF Core's default.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder").HasOne("Melsano.Signer.Site.Entities.Folder", "ParentFolder").WithMany().HasForeignKey("ParentFolderId");
        // Deleting a subscription cascades to its folders, folder accesses, invoices, invoice
        // totals and transactions, but the Restrict on documents makes that delete fail while any
        // document remains.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder").HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription").WithMany().HasForeignKey("SubscriptionId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.FolderAccess").HasOne("Melsano.Signer.Site.Entities.Folder", "Folder").WithMany("FolderAccesses").HasForeignKey("FolderId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Invoice").HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription").WithMany("Invoices").HasForeignKey("SubscriptionId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.InvoiceTotal").HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice").WithMany("InvoiceTotals").HasForeignKey("InvoiceId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("Notifications").HasForeignKey("DocumentId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("Notifications").HasForeignKey("UserId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany("Observers").HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("Observers").HasForeignKey("UserId").OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting").HasOne("Melsano.Signer.Site.Entities.Agent", "Agent").WithMany().HasForeignKey("AgentId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser").HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule").WithMany("SignRuleUsers").HasForeignKey("SignRuleId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("SignRuleUsers").HasForeignKey("UserId").OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany().HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse").HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "TermsOfUseVersion").WithMany().HasForeignKey("TermsOfUseVersionId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany().HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade);
        // One-to-one with the key on Subscription.OwnerId. EF Core therefore gives OwnerId a
        // unique index, and a user can own at most one subscription.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription").HasOne("Melsano.Signer.Site.Entities.User", "Owner").WithOne().HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Transaction").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithMany().HasForeignKey("DocumentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Transaction").HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice").WithMany().HasForeignKey("InvoiceId").OnDelete(DeleteBehavior.Cascade);
        // The generic HasForeignKey overload names the dependent side of a one-to-one. Here
        // XadesOptions and XmlNamespace hold the key, at most one per flow action or document.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.XadesOptions").HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction").WithOne().HasForeignKey("Melsano.Signer.Site.Entities.XadesOptions", "FlowActionId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.XmlNamespace").HasOne("Melsano.Signer.Site.Entities.Document", "Document").WithOne().HasForeignKey("Melsano.Signer.Site.Entities.XmlNamespace", "DocumentId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Application").HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription").WithMany().HasForeignKey("SubscriptionId").OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.User").HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion").WithMany().HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");
        modelBuilder.Entity("Melsano.Signer.Site.Entities.User").HasOne("Melsano.Signer.Site.Entities.SignatureInitialsImage", "SignatureInitialsImage").WithMany().HasForeignKey("SignatureInitialsImageId");
        // SetNull clears FolderId on document generations when their folder is deleted, instead of
        // removing those rows.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentGeneration").HasOne("Melsano.Signer.Site.Entities.Folder", "Folder").WithMany().HasForeignKey("FolderId").OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentGeneration").HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription").WithMany().HasForeignKey("SubscriptionId").OnDelete(DeleteBehavior.Restrict);
        // Approvers cascade with their user. Signers, on the next line, use Restrict, so a user
        // with signer rows cannot be deleted until those rows go.
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("Approvers").HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer").HasOne("Melsano.Signer.Site.Entities.User", "User").WithMany("Signers").HasForeignKey("UserId").OnDelete(DeleteBehavior.Restrict);
        // Relationships added to the site's model after that migration (two links between the same entities).
        modelBuilder.Entity<Creditcard>().HasOne(c => c.GatewayCustomer).WithMany(g => g.Creditcards).HasForeignKey(c => c.GatewayCustomerId);
        // The customer also points back at one chosen card, a second relationship between the same
        // two entities. Stating both explicitly fixes which navigation belongs to which foreign
        // key.
        modelBuilder.Entity<GatewayCustomer>().HasOne(g => g.SelectedCreditcard).WithMany().HasForeignKey(g => g.SelectedCreditcardId);
        // Composite key of group and document: one row per pair, so a document joins a given group
        // at most once.
        modelBuilder.Entity<DocumentGroupDocument>().HasKey(d => new { d.DocumentGroupId, d.DocumentId });
    }
}
