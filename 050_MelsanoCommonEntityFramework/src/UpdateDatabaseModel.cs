/*
 * Input for choosing how migrations connect: the application's own user, a full connection string,
 * or a SQL username and password.
 */
namespace Melsano.CommonEntityFramework
{
    public class UpdateDatabaseModel
    {
		public bool UseApplicationUser { get; set; }
		public bool UseConnectionString { get; set; }
		public bool UseCredentials { get; set; }

		public string Username { get; set; }
		public string Password { get; set; }
		public string ConnectionString { get; set; }
		public string ProviderName { get; set; }
    }
}
