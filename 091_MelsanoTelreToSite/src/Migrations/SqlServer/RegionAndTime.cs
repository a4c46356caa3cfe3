/*
 * Adds required per-user date format, time zone and culture columns to dbo.AspNetUsers and seeds
 * matching defaults into dbo.Settings. Up works in three steps: it adds the columns as nullable,
 * fills every existing row, and only then makes them NOT NULL. Down deletes the seeded settings
 * and drops the columns, so any stored values are lost.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System;
    using System.Data.Entity.Migrations;
    using Melsano.TelreTo.Api;
    
    public partial class RegionAndTime : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AspNetUsers", "DateFormat", c => c.String(nullable: true, maxLength: 20, unicode: false));
            AddColumn("dbo.AspNetUsers", "TimeZone", c => c.String(nullable: true, maxLength: 50, unicode: false));
            AddColumn("dbo.AspNetUsers", "Culture", c => c.String(nullable: true, maxLength: 20, unicode: false));
            
            // The time zone Id and culture name come from the process running the migration, so
            // existing users get that host's values.
            Sql(string.Format("UPDATE dbo.AspNetUsers SET DateFormat = '{0}'", DateFormats.Ddmmyyyy));
            // Replace doubles single quotes so the value stays inside the T-SQL literal; a value
            // a'b is written as 'a''b'.
            Sql(string.Format("UPDATE dbo.AspNetUsers SET TimeZone = '{0}'", TimeZoneInfo.Local.Id.Replace("'", "''")));
            Sql(string.Format("UPDATE dbo.AspNetUsers SET Culture = '{0}'", System.Globalization.CultureInfo.CurrentCulture.Name.Replace("'", "''")));
            
            // The UPDATEs above have no WHERE clause and fill every row, so switching to NOT NULL
            // here succeeds. Run before them, this would fail on existing rows that still hold
            // NULL.
            AlterColumn("dbo.AspNetUsers", "DateFormat", c => c.String(nullable: false, maxLength: 20, unicode: false));
            AlterColumn("dbo.AspNetUsers", "TimeZone", c => c.String(nullable: false, maxLength: 50, unicode: false));
            AlterColumn("dbo.AspNetUsers", "Culture", c => c.String(nullable: false, maxLength: 20, unicode: false));

            // The same three values are stored under keys taken from Settings; Down deletes rows
            // by these keys.
            Sql(string.Format("INSERT INTO dbo.Settings ([Key], [Value]) VALUES ('{0}', '{1}')", Settings.DefaultDateFormat, DateFormats.Ddmmyyyy));
            Sql(string.Format("INSERT INTO dbo.Settings ([Key], [Value]) VALUES ('{0}', '{1}')", Settings.DefaultTimeZone, TimeZoneInfo.Local.Id.Replace("'", "''")));
            Sql(string.Format("INSERT INTO dbo.Settings ([Key], [Value]) VALUES ('{0}', '{1}')", Settings.DefaultCulture, System.Globalization.CultureInfo.CurrentCulture.Name.Replace("'", "''")));
        }
        
        public override void Down()
        {
            Sql(string.Format("DELETE FROM dbo.Settings WHERE [Key] = '{0}'", Settings.DefaultCulture));
            Sql(string.Format("DELETE FROM dbo.Settings WHERE [Key] = '{0}'", Settings.DefaultTimeZone));
            Sql(string.Format("DELETE FROM dbo.Settings WHERE [Key] = '{0}'", Settings.DefaultDateFormat));

            DropColumn("dbo.AspNetUsers", "Culture");
            DropColumn("dbo.AspNetUsers", "TimeZone");
            DropColumn("dbo.AspNetUsers", "DateFormat");
        }
    }
}
