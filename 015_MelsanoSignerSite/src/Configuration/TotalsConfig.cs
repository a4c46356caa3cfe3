/*
 * Holds pagination and totals settings, mostly as pairs of a numeric threshold that defaults to
 * 10000 and a hide flag, several of which default to true.
 */
namespace Melsano.Signer.Site.Configuration;

public class TotalsConfig
{
    /// <summary>
    /// Se <c>true</c> o sistema não apresentará o total de registros da paginação em consultas. 
    /// </summary>
    public bool HideOrganizationDocumentTotals { get; set; }

    /// <summary>
    /// Unlike the flags paired with thresholds below, both organization document flags default to
    /// false.
    /// </summary>
    public bool HideOrganizationDocumentPaginationTotals { get; set; }

    /// <summary>
    /// The threshold and its flag are stored as separate settings, and this class never compares
    /// any count against them.
    /// </summary>
    public int HideDocumentPaginationTotalTreshold { get; set; } = 10000; 
    public bool HideDocumentPaginationTotal { get; set; } = true;

    public int HideOrganizationDocumentTotalsTreshold { get; set; } = 10000;

    public int HideOrganizationDocumentPaginationTotalsTreshold { get; set; } = 10000;

    public int HideEventPaginationTotalTreshold { get; set; } = 10000;
    public bool HideEventPaginationTotal { get; set; } = true;

    public int HideOrganizationContactTotalsThreshold { get; set; } = 10000;
    public bool HideOrganizationContactPaginationTotals { get; set; } = true;

    public int HideReceiptPaginationTotalTreshold { get; set; } = 10000;
    public bool HideReceiptPaginationTotal { get; set; } = true;
}
