namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Defines where the validation mark will be positioned on the page.
/// </summary>
public enum MarkPositions
{
    /// <summary>
    /// Stamp validation mark at the top of PDF pages.
    /// </summary>
    Top,

    /// <summary>
    /// Stamp validation mark at the bottom of PDF pages.
    /// </summary>
    Bottom,
    
    /// <summary>
    /// Stamp validation mark at the left side of PDF pages.
    /// </summary>
    Left,
    
    /// <summary>
    /// Stamp validation mark at the right side of PDF pages.
    /// </summary>
    Right
}
