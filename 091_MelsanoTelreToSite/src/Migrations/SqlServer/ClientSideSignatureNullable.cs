namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ClientSideSignatureNullable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ClientSideSignatureNullable));
        
        string IMigrationMetadata.Id
        {
            get { return "201706052131166_ClientSideSignatureNullable"; }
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
            DropForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropIndex("dbo.Authentications", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.SignatureProcesses", new[] { "ClientSideSignatureId" });
            AlterColumn("dbo.Authentications", "ClientSideSignatureId", c => c.Guid());
            AlterColumn("dbo.SignatureProcesses", "ClientSideSignatureId", c => c.Guid());
            CreateIndex("dbo.Authentications", "ClientSideSignatureId");
            CreateIndex("dbo.SignatureProcesses", "ClientSideSignatureId");
            AddForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures", "Id");
            AddForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures");
            DropIndex("dbo.SignatureProcesses", new[] { "ClientSideSignatureId" });
            DropIndex("dbo.Authentications", new[] { "ClientSideSignatureId" });
            AlterColumn("dbo.SignatureProcesses", "ClientSideSignatureId", c => c.Guid(nullable: false));
            AlterColumn("dbo.Authentications", "ClientSideSignatureId", c => c.Guid(nullable: false));
            CreateIndex("dbo.SignatureProcesses", "ClientSideSignatureId");
            CreateIndex("dbo.Authentications", "ClientSideSignatureId");
            AddForeignKey("dbo.SignatureProcesses", "ClientSideSignatureId", "dbo.ClientSideSignatures", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Authentications", "ClientSideSignatureId", "dbo.ClientSideSignatures", "Id", cascadeDelete: true);
        }
    }
}
