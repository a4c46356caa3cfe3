namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class PostgreInitial : IMigrationMetadata
    {
    }
}
