/*
 * Extends dbo.SignatureProcesses with columns for XML signing data and drops two SHA-1 columns.
 * Down reverses this but restores only the dropped columns' shape, not their data.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class XmlSignature : DbMigration
    {
        /// <summary>
        /// None of the added columns sets nullable: false, so existing rows stay valid with NULL in
        /// each.
        /// </summary>
        public override void Up()
        {
            // With fixedLength true and unicode false, this is a fixed three-character non-Unicode
            // column.
            AddColumn("dbo.SignatureProcesses", "XmlTypeCode", c => c.String(maxLength: 3, fixedLength: true, unicode: false));
            AddColumn("dbo.SignatureProcesses", "IdResolutionTableJson", c => c.String());
            AddColumn("dbo.SignatureProcesses", "XmlDetachedResourceUri", c => c.String());
            AddColumn("dbo.SignatureProcesses", "Xml", c => c.Binary());
            // A fixed 20-byte binary column, the same shape as the two ...Sha1 columns dropped
            // below.
            AddColumn("dbo.SignatureProcesses", "TransactionInfoHash", c => c.Binary(maxLength: 20, fixedLength: true));
            AddColumn("dbo.SignatureProcesses", "XmlElementToSignId", c => c.String());
            AddColumn("dbo.SignatureProcesses", "XmlOnlineResourceToSignUri", c => c.Binary());
            AddColumn("dbo.SignatureProcesses", "XmlSignatureElementId", c => c.String());
            AddColumn("dbo.SignatureProcesses", "XmlSignatureElementLocationJson", c => c.String());
            // Dropping these columns discards their data; Down re-creates them empty.
            DropColumn("dbo.SignatureProcesses", "DataToSignSha1");
            DropColumn("dbo.SignatureProcesses", "CadesCmsToCoSignSha1");
        }
        
        /// <summary>
        /// Adds back the two 20-byte columns before dropping every column that Up added, so data
        /// held in the newer columns is lost.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.SignatureProcesses", "CadesCmsToCoSignSha1", c => c.Binary(maxLength: 20, fixedLength: true));
            AddColumn("dbo.SignatureProcesses", "DataToSignSha1", c => c.Binary(maxLength: 20, fixedLength: true));
            DropColumn("dbo.SignatureProcesses", "XmlSignatureElementLocationJson");
            DropColumn("dbo.SignatureProcesses", "XmlSignatureElementId");
            DropColumn("dbo.SignatureProcesses", "XmlOnlineResourceToSignUri");
            DropColumn("dbo.SignatureProcesses", "XmlElementToSignId");
            DropColumn("dbo.SignatureProcesses", "TransactionInfoHash");
            DropColumn("dbo.SignatureProcesses", "Xml");
            DropColumn("dbo.SignatureProcesses", "XmlDetachedResourceUri");
            DropColumn("dbo.SignatureProcesses", "IdResolutionTableJson");
            DropColumn("dbo.SignatureProcesses", "XmlTypeCode");
        }
    }
}
