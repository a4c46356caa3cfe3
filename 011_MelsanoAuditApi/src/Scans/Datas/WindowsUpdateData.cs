/*
 * A single flag for whether Windows Update is enabled.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class WindowsUpdateData
    {
        public bool Enabled { get; set; }
    }
}
