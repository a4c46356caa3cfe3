/*
 * Holds only the user name of the session at scan time.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class CurrentSessionUserData
    {
        public string? UserName { get; set; }
    }
}
