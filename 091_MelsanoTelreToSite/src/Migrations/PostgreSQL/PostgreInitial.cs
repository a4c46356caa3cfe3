/*
 * Removes a PostgreSQL database schema as an Entity Framework 6 migration. Down works in a fixed
 * order: it drops the foreign keys, then the indexes, then the tables, and finally runs two SQL
 * scripts held as resources on DbScripts. Each step clears the dependencies that would block the
 * next one. The `dbo.` prefix on every name gives the schema that the tables and constraints live
 * in.
 */
namespace Melsano.TelreTo.Site.Migrations.PostgreSQL {
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    public partial class PostgreInitial : DbMigration
    {

        /// <summary>
        /// The order matters. A table cannot be dropped while a foreign key still points at it, so
        /// all constraints go first. Indexes and tables follow, and the scripts run last, once the
        /// tables they sit beside are gone.
        /// </summary>
        public override void Down()
        {
            // SignatureProcesses references StoredBlobs through four columns (XmlBlobId,
            // PadesTransferDataBlobId, DataToSignBlobId, CadesCmsToCoSignBlobId). Every one of
            // these constraints must be removed before StoredBlobs can be dropped further down.
            DropForeignKey("dbo.SignatureProcesses", "XmlBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.SignatureProcesses", "SignaturePolicyId", "dbo.SignaturePolicies");
            DropForeignKey("dbo.SignatureProcesses", "SecurityContextId", "dbo.SecurityContexts");
            DropForeignKey("dbo.SignatureProcesses", "PadesTransferDataBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "DataToSignBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropForeignKey("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId", "dbo.StoredBlobs");
            // SignaturePolicies references itself through UnderlyingPolicyId. This
            // self-referencing constraint must go before the SignaturePolicies table can be
            // dropped.
            DropForeignKey("dbo.SignaturePolicies", "UnderlyingPolicyId", "dbo.SignaturePolicies");
            DropForeignKey("dbo.SignaturePolicies", "TimestampPlanId", "dbo.TimestampPlans");
            DropForeignKey("dbo.TimestampRequesters", "PlanId", "dbo.TimestampPlans");
            DropForeignKey("dbo.TimestampRequests", "RequesterId", "dbo.TimestampRequesters");
            DropForeignKey("dbo.SignaturePolicies", "SecurityContextId", "dbo.SecurityContexts");
            DropForeignKey("dbo.AspNetUserRoles", "RoleId", "dbo.AspNetRoles");
            DropForeignKey("dbo.Authentications", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.Authentications", "SecurityContextId", "dbo.SecurityContexts");
            DropForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropForeignKey("dbo.ApiTransactions", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.SecurityContexts", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.SecurityContextItems", "SecurityContextId", "dbo.SecurityContexts");
            DropForeignKey("dbo.AspNetUserRoles", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserLogins", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.IntermediateCAs", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.Events", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserClaims", "UserId", "dbo.AspNetUsers");
            // When DropIndex gets a column array, Entity Framework builds the index name as "IX_"
            // followed by the column names joined with underscores. Here that gives
            // IX_CadesCmsToCoSignBlobId.
            DropIndex("dbo.SignatureProcesses", new[] { "CadesCmsToCoSignBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "PadesTransferDataBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "DataToSignBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "XmlBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "SecurityContextId" });
            DropIndex("dbo.SignatureProcesses", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.SignatureProcesses", new[] { "UserId" });
            DropIndex("dbo.SignatureProcesses", new[] { "SignaturePolicyId" });
            DropIndex("dbo.TimestampRequests", new[] { "RequesterId" });
            // When DropIndex gets a string, that string is used as the index name exactly as
            // written. No name is built from columns.
            DropIndex("dbo.TimestampRequesters", "IX_Name");
            DropIndex("dbo.TimestampPlans", new[] { "Name" });
            DropIndex("dbo.SignaturePolicies", new[] { "UnderlyingPolicyId" });
            DropIndex("dbo.SignaturePolicies", new[] { "SecurityContextId" });
            DropIndex("dbo.SignaturePolicies", new[] { "TimestampPlanId" });
            DropIndex("dbo.SignaturePolicies", "IX_Name");
            DropIndex("dbo.AspNetRoles", "RoleNameIndex");
            DropIndex("dbo.Authentications", new[] { "SecurityContextId" });
            DropIndex("dbo.Authentications", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.Authentications", new[] { "UserId" });
            DropIndex("dbo.Authentications", new[] { "Nonce" });
            DropIndex("dbo.SecurityContextItems", new[] { "SecurityContextId" });
            DropIndex("dbo.SecurityContexts", "IX_Name");
            DropIndex("dbo.AspNetUserRoles", new[] { "RoleId" });
            DropIndex("dbo.AspNetUserRoles", new[] { "UserId" });
            DropIndex("dbo.AspNetUserLogins", new[] { "UserId" });
            DropIndex("dbo.IntermediateCAs", "IX_CertificateThumbprint");
            DropIndex("dbo.Events", new[] { "UserId" });
            DropIndex("dbo.AspNetUserClaims", new[] { "UserId" });
            DropIndex("dbo.AspNetUsers", "UserNameIndex");
            // For a composite index the column names are joined in order. This call therefore
            // targets IX_UserId_DateUtc on ApiTransactions.
            DropIndex("dbo.ApiTransactions", new[] { "UserId", "DateUtc" });
            // The foreign keys between these tables are already gone. That is why StoredBlobs can
            // be dropped ahead of SignatureProcesses, even though SignatureProcesses referenced
            // it.
            DropTable("dbo.StoredBlobs");
            DropTable("dbo.SignatureProcesses");
            DropTable("dbo.TimestampRequests");
            DropTable("dbo.TimestampRequesters");
            DropTable("dbo.TimestampPlans");
            DropTable("dbo.SignaturePolicies");
            DropTable("dbo.Settings");
            DropTable("dbo.AspNetRoles");
            DropTable("dbo.ClientSideSignatures");
            DropTable("dbo.Authentications");
            DropTable("dbo.SecurityContextItems");
            DropTable("dbo.SecurityContexts");
            DropTable("dbo.AspNetUserRoles");
            DropTable("dbo.AspNetUserLogins");
            DropTable("dbo.IntermediateCAs");
            DropTable("dbo.Events");
            DropTable("dbo.AspNetUserClaims");
            DropTable("dbo.AspNetUsers");
            DropTable("dbo.ApiTransactions");
            // Both scripts run after all table drops. Passing suppressTransaction: false keeps
            // their statements in the same migration transaction as the operations above.
            Sql(DbScripts.PostgreSetup_down, suppressTransaction: false);
            Sql(DbScripts.Hangfire_1_4_7_1_down, suppressTransaction: false);
        }
    }
}
