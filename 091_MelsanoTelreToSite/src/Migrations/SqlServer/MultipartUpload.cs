namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class MultipartUpload : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MultipartUpload));
        
        string IMigrationMetadata.Id
        {
            get { return "201701041426448_MultipartUpload"; }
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
            AddColumn("dbo.StoredBlobs", "UploadTicket", c => c.String(maxLength: 200));
            AddColumn("dbo.StoredBlobs", "TruncatedPart", c => c.Int(nullable: false));
            AddColumn("dbo.StoredBlobs", "IV", c => c.Binary(maxLength: 12, fixedLength: true));
            DropColumn("dbo.StoredBlobs", "LastAccessUtc");
        }
        
        public override void Down()
        {
            AddColumn("dbo.StoredBlobs", "LastAccessUtc", c => c.DateTime(nullable: false));
            DropColumn("dbo.StoredBlobs", "IV");
            DropColumn("dbo.StoredBlobs", "TruncatedPart");
            DropColumn("dbo.StoredBlobs", "UploadTicket");
        }
    }
}
