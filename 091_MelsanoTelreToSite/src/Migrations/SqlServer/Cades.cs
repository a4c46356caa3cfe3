/*
 * Entity Framework migration that adds columns to ClientSideSignatures and SignatureProcesses,
 * makes SignatureProcesses.DataToSign nullable, then deletes ClientSideSignatures rows that
 * nothing references. Down reverses only the schema changes.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Cades : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ClientSideSignatures", "ToSignData", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "CadesEncapsulateContent", c => c.Boolean());
            // The non-nullable one-character TypeCode needs a default, so every existing process
            // gets "P".
            AddColumn("dbo.SignatureProcesses", "TypeCode", c => c.String(nullable: false, maxLength: 1, fixedLength: true, defaultValue: "P"));
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSign", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSignSha1", c => c.Binary(maxLength: 20, fixedLength: true));
            AlterColumn("dbo.SignatureProcesses", "DataToSign", c => c.Binary());

            // This keeps only signatures referenced from Authentications or SignatureProcesses. If
            // either column returns a NULL, NOT IN matches no row and nothing is deleted.
            Sql(@"
                DELETE dbo.ClientSideSignatures WHERE Id NOT IN (
                    (SELECT ClientSideSignatureId FROM Authentications)
                    UNION
                    (SELECT ClientSideSignatureId FROM SignatureProcesses)
                )
            ");
        }
        
        public override void Down()
        {
            // Restoring NOT NULL needs a value in every DataToSign row, and the rows deleted in Up
            // are not brought back.
            AlterColumn("dbo.SignatureProcesses", "DataToSign", c => c.Binary(nullable: false));
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSignSha1");
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSign");
            DropColumn("dbo.SignatureProcesses", "TypeCode");
            DropColumn("dbo.SignatureProcesses", "CadesEncapsulateContent");
            DropColumn("dbo.ClientSideSignatures", "ToSignData");
        }
    }
}
