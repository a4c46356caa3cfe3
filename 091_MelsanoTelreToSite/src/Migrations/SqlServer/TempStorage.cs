namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class TempStorage : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TempStorage));
        
        string IMigrationMetadata.Id
        {
            get { return "201605052341184_TempStorage"; }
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
            AddColumn("dbo.SignatureProcesses", "XmlFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "DataToSignFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "PadesTransferDataFileId", c => c.Guid());
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSignFileId", c => c.Guid());
            DropColumn("dbo.SignatureProcesses", "Xml");
            DropColumn("dbo.SignatureProcesses", "DataToSign");
            DropColumn("dbo.SignatureProcesses", "PadesTransferData");
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSign");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSign", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "PadesTransferData", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "DataToSign", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "Xml", c => c.Binary());
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSignFileId");
            DropColumn("dbo.SignatureProcesses", "PadesTransferDataFileId");
            DropColumn("dbo.SignatureProcesses", "DataToSignFileId");
            DropColumn("dbo.SignatureProcesses", "XmlFileId");
        }
    }
}
