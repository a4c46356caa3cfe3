using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Hangfire : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Hangfire));
        
        string IMigrationMetadata.Id
        {
            get { return "201704062323330_Hangfire"; }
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
            AddColumn("dbo.AspNetUsers", "CustomerId", c => c.String(maxLength: 100));
            Sql(DbScripts.Hangfire_1_6_12_up);
        }
        
        public override void Down()
        {
            DropColumn("dbo.AspNetUsers", "CustomerId");
            Sql(DbScripts.Hangfire_1_6_12_down);
        }
    }
}
