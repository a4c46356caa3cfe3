namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class WebPkiIntegration : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(WebPkiIntegration));

        string IMigrationMetadata.Id
        {
            get { return "201509171505365_WebPkiIntegration"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            Sql("DELETE [dbo].[SignatureProcesses]");

            // WebPki

            DropForeignKey("dbo.AuthProcesses", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.AuthProcesses", new[] { "UserId" });
            CreateTable(
                "dbo.Authentications",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Nonce = c.Binary(nullable: false, maxLength: 16, fixedLength: true),
                        UserId = c.String(nullable: false, maxLength: 128),
                        ClientSideSignatureId = c.Guid(nullable: false),
                        SecurityContextId = c.Guid(),
                        SecurityTokenRemovalTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ClientSideSignatures", t => t.ClientSideSignatureId, cascadeDelete: true)
                .ForeignKey("dbo.SecurityContexts", t => t.SecurityContextId)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => t.Nonce)
                .Index(t => t.UserId)
                .Index(t => t.ClientSideSignatureId)
                .Index(t => t.SecurityContextId);
            
            CreateTable(
                "dbo.ClientSideSignatures",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Digest = c.Binary(maxLength: 64),
                        DigestAlgorithm = c.String(maxLength: 10, fixedLength: true, unicode: false),
                        Signature = c.Binary(),
                        IsForAuthentication = c.Boolean(nullable: false),
                        CertificateContent = c.Binary(maxLength: 512),
                    })
                .PrimaryKey(t => t.Id);

            AddColumn("dbo.SignatureProcesses", "ClientSideSignatureId", c => c.Guid(nullable: false));
            AddColumn("dbo.SignatureProcesses", "VisualRepresentationJson", c => c.String());
            AddColumn("dbo.SignatureProcesses", "DataToSign", c => c.Binary(nullable: false));

            CreateIndex("dbo.SignatureProcesses", "ClientSideSignatureId");
            AddForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures", "Id", cascadeDelete: true);

            DropTable("dbo.AuthProcesses");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.AuthProcesses",
                c => new
                    {
                        Nonce = c.Binary(nullable: false, maxLength: 16),
                        UserId = c.String(nullable: false, maxLength: 128),
                        SecurityTokenRemovalTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Nonce);
            
            DropForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropForeignKey("dbo.Authentications", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.Authentications", "SecurityContextId", "dbo.SecurityContexts");
            DropForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures");

            DropIndex("dbo.SignatureProcesses", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.Authentications", new[] { "SecurityContextId" });
            DropIndex("dbo.Authentications", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.Authentications", new[] { "UserId" });
            DropIndex("dbo.Authentications", new[] { "Nonce" }); 

            DropColumn("dbo.SignatureProcesses", "DataToSign");
            DropColumn("dbo.SignatureProcesses", "VisualRepresentationJson");
            DropColumn("dbo.SignatureProcesses", "ClientSideSignatureId");

            DropTable("dbo.ClientSideSignatures");
            DropTable("dbo.Authentications");

            CreateIndex("dbo.AuthProcesses", "UserId");
            AddForeignKey("dbo.AuthProcesses", "UserId", "dbo.AspNetUsers", "Id", cascadeDelete: true);
        }
    }
}
