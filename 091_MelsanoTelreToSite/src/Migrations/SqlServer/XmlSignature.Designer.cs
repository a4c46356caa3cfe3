namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class XmlSignature : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(XmlSignature));
        
        string IMigrationMetadata.Id
        {
            get { return "201601212250411_XmlSignature"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
