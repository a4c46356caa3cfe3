/*
 * Carries everything one id-scan validation pass needs and produces. FaceTecIdScanService fills
 * the context with the subscription, settings, session, attempt data, OCR fields, side and budget
 * state, adds the front chosen fields and MRZ data on the back side, then hands it to CheckFront
 * or CheckBack. Derived properties decide whether UX skips are allowed and whether an MRZ check
 * applies. The Validations and SkippedValidationStrategiesToImproveUX lists are then copied into
 * the decision metadata.
 */
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using System.Collections.Generic;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio;

public class FaceTecIdScanValidationStepResult
{
    public FaceTecIdScanValidationSteps Step { get; set; }
    public Dictionary<FaceTecIdScanValidationStrategies, double> PossibleImprovements { get; set; } = new Dictionary<FaceTecIdScanValidationStrategies, double>();
    /// <summary>
    /// Recomputed on every read, and a tie passes: a Score of 0.8 against a PassThreshold of 0.8
    /// counts as passed.
    /// </summary>
    public bool Passed => Score >= PassThreshold;

    public double Score { get; set; }
    public double PassThreshold { get; set; }
}

public class FaceTecIdScanValidationContext
{
    public Subscription Subscription { get; set; } = null!;
    public BioConfig BioConfig { get; set; } = null!;
    public BioSession BioSession { get; set; } = null!;
    public FaceTecIdScanSettings Settings { get; set; } = new FaceTecIdScanSettings();
    public TelreTo.Api.Bio.Sessions.IdentificationDocumentParams? ExpectedIdCaptureParams { get; set; } = null;
    public FaceTecV10IdScanAttemptStorageData AttemptData { get; set; } = null!;
    public IdentificationDocumentFields? CurrentFields { get; set; } = null!;
    public FaceTecIdScanDocumentSides CurrentDocumentSide { get; set; }
    public bool IsOneSidedDocument { get; set; }
    public IdentificationDocumentFields? FrontChosenFields { get; set; }
    public IdentificationDocumentMrzData? MrzData { get; set; }

    /// <summary>
    /// A new list is built on each access, so changes made to a returned list are lost.
    /// </summary>
    public List<FaceTecIdScanMrzCheckCondition> MrzCheckConditions => new()
    {
        new FaceTecIdScanMrzCheckCondition
        {
            DocumentCountry = "Paraguay",
            DocumentType = FaceTecDocumentTypes.GovernmentIssuedPhotoId,
        },
    };

    public bool IsUnderBudget { get; set; }

    /// <summary>
    /// Skips are allowed only after the attempt budget is spent. A video identification session's
    /// own flag wins, and other sessions use the settings value.
    /// </summary>
    public bool AllowStrategySkipsForUxImprovement =>
        !IsUnderBudget
        && ((BioSession as VideoIdentificationSession)?.AllowIdCaptureValidationSkips
            ?? Settings.AllowIdCaptureValidationSkips);

    public bool ShouldCheckMrz
    {
        get
        {
            // The MRZ check applies only on the back side, and only once a front attempt has been
            // chosen.
            if (CurrentDocumentSide != FaceTecIdScanDocumentSides.Back || FrontChosenFields == null)
            {
                return false;
            }

            FaceTecDocumentTypes? documentType = FaceTecDocumentTypesExtensions.FromFaceTecOcrDefinition(FrontChosenFields.DocumentType);
            if (documentType is null)
            {
                return false;
            }

            // A blank condition country matches any country. Otherwise the countries are compared
            // trimmed and case-insensitively, so a null front country never matches.
            return MrzCheckConditions.Any(condition => condition.DocumentType == documentType
                                                       && (string.IsNullOrWhiteSpace(condition.DocumentCountry)
                                                           || condition.DocumentCountry.Trim().Equals(FrontChosenFields.DocumentCountry?.Trim(), StringComparison.InvariantCultureIgnoreCase)));
        }
    }

    /// <summary>
    /// These are public fields, not properties. handleDecisionAsync reads both lists into
    /// FaceTecIdScanDecisionMetadata.
    /// </summary>
    public List<FaceTecIdScanValidationStepResult> Validations = new List<FaceTecIdScanValidationStepResult>();
    public List<FaceTecIdScanValidationStrategies> SkippedValidationStrategiesToImproveUX = new List<FaceTecIdScanValidationStrategies>();
}
