/*
 * Adds TsaPolicyId, which is nullable and at most 100 characters, and ProtocolCode to
 * TimestampRequesters; Down drops both in reverse order.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class V1_18_0 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TimestampRequesters", "TsaPolicyId", c => c.String(maxLength: 100));
            // Because the column is non-null, the "TSP" default fills existing rows; as a
            // fixed-length non-Unicode column of 8, shorter values are padded with spaces.
            AddColumn("dbo.TimestampRequesters", "ProtocolCode", c => c.String(nullable: false, maxLength: 8, fixedLength: true, unicode: false, defaultValue: "TSP"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TimestampRequesters", "ProtocolCode");
            DropColumn("dbo.TimestampRequesters", "TsaPolicyId");
        }
    }
}
