/*
 * Stamp layout settings with defaults, while the nullable font and logo fields stay null unless
 * set.
 */
using System;

namespace Melsano.Scanner.Api;

public class ValidationStampConfig
{
    /// <summary>
    /// Default applies on construction, so a new config places the stamp on the Right.
    /// </summary>
    public ValidationStampPositions Position {get;set;} = ValidationStampPositions.Right;
    public int? FontSize {get;set;}
    public Guid? LogoBlobId {get;set;}
    public string? LogoContentType {get;set;}
    public ValidationStampRotations? LogoRotation {get;set;}
    public double? LogoWidthCentimeters {get;set;}
    public double? LogoHeightCentimeters {get;set;}
    public double? LogoMarginRightCentimeters {get;set;}
    public double? LogoMarginBottomCentimeters {get;set;}
    /// <summary>
    /// Default sizes are 0.5 for height, 1.5 for leading and trailing and 0.3 for the margin to the
    /// page, in the centimetres their names give.
    /// </summary>
    public double HeightCentimeters {get;set;} = 0.5;
    public double LeadingCentimeters {get;set;} = 1.5;
    public double TrailingCentimeters {get;set;} = 1.5;
    public double MarginToPageCentimeters {get;set;} = 0.3;
}
