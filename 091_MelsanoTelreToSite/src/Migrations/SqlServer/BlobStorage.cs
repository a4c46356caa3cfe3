namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class BlobStorage : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(BlobStorage));
        
        string IMigrationMetadata.Id
        {
            get { return "201606022329242_BlobStorage"; }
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
            CreateTable(
                "dbo.StoredBlobs",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        StorageFormat = c.String(nullable: false, maxLength: 1, fixedLength: true, unicode: false),
                        Length = c.Long(nullable: false),
                        TimestampUtc = c.DateTime(nullable: false),
                        LastAccessUtc = c.DateTime(nullable: false),
                        ExpiresOnUtc = c.DateTime(),
                        ZipAlgorithm = c.Int(nullable: false),
                        TempContainer = c.String(maxLength: 100),
                        LocationType = c.String(maxLength: 100),
                        Location = c.String(maxLength: 64),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.SignatureProcesses", "XmlBlobId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "DataToSignBlobId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "PadesTransferDataBlobId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId", c => c.Guid());
            CreateIndex("dbo.SignatureProcesses", "XmlBlobId");
            CreateIndex("dbo.SignatureProcesses", "DataToSignBlobId");
            CreateIndex("dbo.SignatureProcesses", "PadesTransferDataBlobId");
            CreateIndex("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId");
            AddForeignKey("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId", "dbo.StoredBlobs", "Id");
            AddForeignKey("dbo.SignatureProcesses", "DataToSignBlobId", "dbo.StoredBlobs", "Id");
            AddForeignKey("dbo.SignatureProcesses", "PadesTransferDataBlobId", "dbo.StoredBlobs", "Id");
            AddForeignKey("dbo.SignatureProcesses", "XmlBlobId", "dbo.StoredBlobs", "Id");
            
            Sql(DbScripts.TempFileToLocalBlob);
            DropColumn("dbo.SignatureProcesses", "XmlFileId");
            DropColumn("dbo.SignatureProcesses", "DataToSignFileId");
            DropColumn("dbo.SignatureProcesses", "PadesTransferDataFileId");
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSignFileId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSignFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "PadesTransferDataFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "DataToSignFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "XmlFileId", c => c.Guid());
            DropForeignKey("dbo.SignatureProcesses", "XmlBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "PadesTransferDataBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "DataToSignBlobId", "dbo.StoredBlobs");
            DropForeignKey("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId", "dbo.StoredBlobs");
            DropIndex("dbo.SignatureProcesses", new[] { "CadesCmsToCoSignBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "PadesTransferDataBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "DataToSignBlobId" });
            DropIndex("dbo.SignatureProcesses", new[] { "XmlBlobId" });
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSignBlobId");
            DropColumn("dbo.SignatureProcesses", "PadesTransferDataBlobId");
            DropColumn("dbo.SignatureProcesses", "DataToSignBlobId");
            DropColumn("dbo.SignatureProcesses", "XmlBlobId");
            DropTable("dbo.StoredBlobs");
        }
    }
}
