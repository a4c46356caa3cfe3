namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class V1_14_0 : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(V1_14_0));
        
        string IMigrationMetadata.Id {
            get { return "201707262040135_V1_14_0"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
