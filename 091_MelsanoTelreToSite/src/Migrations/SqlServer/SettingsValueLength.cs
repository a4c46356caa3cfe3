namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class SettingsValueLength : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SettingsValueLength));

        string IMigrationMetadata.Id
        {
            get { return "201510092304361_SettingsValueLength"; }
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
            AlterColumn("dbo.Settings", "Value", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Settings", "Value", c => c.String(maxLength: 500));
        }
    }
}
