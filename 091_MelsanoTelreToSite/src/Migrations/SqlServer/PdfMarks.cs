namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class PdfMarks : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PdfMarks));
        
        string IMigrationMetadata.Id
        {
            get { return "201607181746209_PdfMarks"; }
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
            AddColumn("dbo.SignatureProcesses", "PadesOptionsJson", c => c.String());
            DropColumn("dbo.SignatureProcesses", "VisualRepresentationJson");
            Sql(DbScripts.CleanClientSideSignatures);
        }
        
        public override void Down()
        {
            AddColumn("dbo.SignatureProcesses", "VisualRepresentationJson", c => c.String());
            DropColumn("dbo.SignatureProcesses", "PadesOptionsJson");
        }
    }
}
