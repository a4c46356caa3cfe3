/*
 * Entity Framework migration that adds an optional TsaPolicyId and a required ProtocolCode to
 * TimestampRequesters.
 */
using System;
using System.Data.Entity.Migrations;

namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
    public partial class V1_18_0 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TimestampRequesters", "TsaPolicyId", c => c.String(maxLength: 100));
            // The SQL default 'TSP' fills existing rows, which a non-null column would otherwise
            // reject.
            AddColumn("dbo.TimestampRequesters", "ProtocolCode", c => c.String(nullable: false, maxLength: 8, defaultValueSql: "'TSP'"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TimestampRequesters", "ProtocolCode");
            DropColumn("dbo.TimestampRequesters", "TsaPolicyId");
        }
    }
}
