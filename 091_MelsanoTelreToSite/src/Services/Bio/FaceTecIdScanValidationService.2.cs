using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
namespace Melsano.TelreTo.Site.Services.Bio;

public class FaceTecIdScanValidationService
{
    private readonly ILogger<FaceTecIdScanValidationService> _logger;
    private readonly IReadOnlyDictionary<FaceTecIdScanValidationStrategies, FaceTecIdScanValidationStrategy> strategies;

    
    public FaceTecIdScanValidationService(
        ILogger<FaceTecIdScanValidationService> logger, ITimeProvider timeProvider)
    {
        this._logger = logger;

        // One instance of each strategy serves every step and every call, so strategies must not
        // keep per-scan state. DateOfExpiration is the only strategy that uses the time provider.
        this.strategies = new Dictionary<FaceTecIdScanValidationStrategies, FaceTecIdScanValidationStrategy>
        {
            [FaceTecIdScanValidationStrategies.OcrTemplateMatching] = new OcrTemplateMatchingStrategy(),
            [FaceTecIdScanValidationStrategies.FrontFieldsLegibility] = new FrontFieldsLegibilityStrategy(),
            [FaceTecIdScanValidationStrategies.DateOfExpiration] = new DateOfExpirationValidationStrategy(timeProvider),
            [FaceTecIdScanValidationStrategies.CountryAllowance] = new CountryAllowanceValidationStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedDocumentType] = new ExpectedDocumentTypeValidationStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedIdNumber] = new ExpectedIdNumberValidationStrategy(),
            [FaceTecIdScanValidationStrategies.FaceToDocumentMatchLevel] = new FaceToDocumentMatchLevelValidationStrategy(),
            [FaceTecIdScanValidationStrategies.MrzLegibility] = new MrzLegibilityValidationStrategy(),
            [FaceTecIdScanValidationStrategies.MrzChecksum] = new MrzChecksumValidationStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedMrzIdNumber] = new ExpectedMrzIdNumberValidationStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedMrzName] = new ExpectedMrzNameValidationStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedMrzDateOfBirth] = new ExpectedMrzDateOfBirthValidationStrategy(),
            [FaceTecIdScanValidationStrategies.FullIdStatus] = new FaceTecIdScanFullIdStatusStrategy(),
            [FaceTecIdScanValidationStrategies.FaceOnDocumentStatus] = new FaceTecIdScanFaceOnDocumentStatusStrategy(),
            [FaceTecIdScanValidationStrategies.TextOnDocumentStatus] = new FaceTecIdScanTextOnDocumentStatusStrategy(),
            [FaceTecIdScanValidationStrategies.MrzStatus] = new FaceTecIdScanMrzStatusStrategy(),
            [FaceTecIdScanValidationStrategies.WatermarkAndHologramStatus] = new FaceTecIdScanWatermarkAndHologramStatusStrategy(),
            [FaceTecIdScanValidationStrategies.IdFoundWithoutQualityIssueDetected] = new FaceTecIdScanIdFoundWithoutQualityIssueStrategy(),
            [FaceTecIdScanValidationStrategies.IdFacePhotoFoundWithoutQualityIssueDetected] = new FaceTecIdScanIdFacePhotoFoundWithoutQualityIssueStrategy(),
            [FaceTecIdScanValidationStrategies.IsUniversalIdMode] = new FaceTecIdScanIsUniversalIdModeStrategy(),
            [FaceTecIdScanValidationStrategies.ExpectedMediaStatus] = new FaceTecIdScanExpectedMediaStatusStrategy(),
            [FaceTecIdScanValidationStrategies.UnexpectedMediaEncountered] = new FaceTecIdScanUnexpectedMediaStrategy(),
        };


    }

    /// <summary>
    /// A new instance is created on each access, so callers cannot change a shared one. It has no
    /// weights, so every strategy weighs one.
    /// </summary>
    public FaceTecIdScanValidationStepSettings RequiredStepDefaultSettings => new FaceTecIdScanValidationStepSettings
    {
        PassThreshold = 1
    };

    /// <summary>
    ///     Computes every applicable validation step against <paramref name="context" />, appending
    /// the results to <see cref="FaceTecIdScanValidationContext.Validations" /> as it goes, and
    /// returns the action to take on the three-way decision (select / force retry / early abort).
    /// </summary>
    public FaceTecIdScanDecisionActions CheckFront(FaceTecIdScanValidationContext context)
    {

        FaceTecIdScanValidationStepResult frontTemplateMatchingVal = computeStepValidation(
            FaceTecIdScanValidationSteps.FrontTemplateMatching, RequiredStepDefaultSettings, context);

        // A template mismatch means the other checks have nothing reliable to read, so the user is
        // asked to rescan at once.
        if (!frontTemplateMatchingVal.Passed)
            return FaceTecIdScanDecisionActions.ForceRetry;

        FaceTecIdScanValidationStepResult frontCorroborationVal = computeStepValidation(
            FaceTecIdScanValidationSteps.FrontCorroboration, RequiredStepDefaultSettings, context);

        // A corroboration failure is not something a new scan can fix, so the flow stops instead
        // of retrying.
        if (!frontCorroborationVal.Passed)
            return FaceTecIdScanDecisionActions.EarlyAbort;


        // These three steps all run without early returns, so context.Validations records every
        // failure before the final decision.
        computeStepValidation(
            FaceTecIdScanValidationSteps.FrontAuthenticity, RequiredStepDefaultSettings, context);
        computeStepValidation(
            FaceTecIdScanValidationSteps.FrontQuality, RequiredStepDefaultSettings, context);
        computeStepValidation(
            FaceTecIdScanValidationSteps.FrontMediaIntegrity, RequiredStepDefaultSettings, context);

        if (context.IsOneSidedDocument)
        { // The MRZ is on the front side of a one-sided document, so its integrity is checked here too.
            computeStepValidation(
                FaceTecIdScanValidationSteps.MrzIntegrity, RequiredStepDefaultSettings, context);
        }

        // A single failing result, including one appended before this call, turns the decision
        // into a retry.
        if (context.Validations.All(v => v.Passed))
            return FaceTecIdScanDecisionActions.Selected;
        else
            return FaceTecIdScanDecisionActions.ForceRetry;
    }

    public FaceTecIdScanDecisionActions CheckBack(FaceTecIdScanValidationContext context)
    {

        FaceTecIdScanValidationStepResult backTemplateMatchingVal = computeStepValidation(
            FaceTecIdScanValidationSteps.BackTemplateMatching, RequiredStepDefaultSettings, context);

        // When skips are allowed, a template mismatch does not stop here. The remaining back steps
        // still run, so the failure can later be waived along with the others.
        if (!backTemplateMatchingVal.Passed && !context.AllowStrategySkipsForUxImprovement)
            return FaceTecIdScanDecisionActions.ForceRetry;

        if (context.ShouldCheckMrz)
        {
            computeStepValidation(
                FaceTecIdScanValidationSteps.MrzIntegrity, RequiredStepDefaultSettings, context);
            computeStepValidation(
                FaceTecIdScanValidationSteps.MrzCorroboration, RequiredStepDefaultSettings, context);
        }

        computeStepValidation(
            FaceTecIdScanValidationSteps.BackCorroboration, RequiredStepDefaultSettings, context);

        computeStepValidation(
            FaceTecIdScanValidationSteps.BackAuthenticity, RequiredStepDefaultSettings, context);
        computeStepValidation(
            FaceTecIdScanValidationSteps.BackQuality, RequiredStepDefaultSettings, context);
        computeStepValidation(
            FaceTecIdScanValidationSteps.BackMediaIntegrity, RequiredStepDefaultSettings, context);




        // This checks every result in context.Validations, not only those added by this call.
        if (context.Validations.All(v => v.Passed))
            return FaceTecIdScanDecisionActions.Selected;

        // If every failing back step is waivable, record the strategies behind the failures as skipped
        // and select the attempt rather than forcing the user to retry.
        if (TryWaiveFailedBackValidations(context))
            return FaceTecIdScanDecisionActions.Selected;

        // Reached only on a retry after the template did not match. Waivable failures from other
        // steps are dropped, so the retry keeps the template failure and any non-waivable
        // failures.
        if (!backTemplateMatchingVal.Passed)
            context.Validations.RemoveAll(
                validation =>
                    !validation.Passed
                    && validation.Step != FaceTecIdScanValidationSteps.BackTemplateMatching
                    && isWaivableOnBackAttemptExhaustion(validation, context));


        return FaceTecIdScanDecisionActions.ForceRetry;
    }

    /// <summary>
    ///     When strategy skips are allowed and every failing validation is waivable, adds the strategies
    /// that lowered those validations to <see cref="FaceTecIdScanValidationContext.SkippedValidationStrategiesToImproveUX" />
    /// and returns true.
    ///     Returns false when skips are not allowed, nothing failed, a failing validation is not waivable,
    /// or no strategy could be named as the cause.
    /// </summary>
    private static bool TryWaiveFailedBackValidations(FaceTecIdScanValidationContext context)
    {

        if (!context.AllowStrategySkipsForUxImprovement)
            return false;

        List<FaceTecIdScanValidationStepResult> failed = context.Validations.FindAll(v => !v.Passed);
        // A single non-waivable failure blocks the whole waiver. The count check also covers an
        // empty list.
        if (failed.Count == 0 || !failed.TrueForAll(v => isWaivableOnBackAttemptExhaustion(v, context)))
            return false;

        List<FaceTecIdScanValidationStrategies> possibleImprovements =
            failed.SelectMany(v => v.PossibleImprovements.Keys).Distinct().ToList();
        // A failure with no strategy scoring below 1 cannot name a cause, so nothing is recorded
        // and the waiver is refused.
        if (possibleImprovements.Count == 0)
            return false;

        // Strategies already in the skipped list are not added again, so repeated waivers do not
        // create duplicates.
        foreach (FaceTecIdScanValidationStrategies improvement in possibleImprovements.Where(s => !context.SkippedValidationStrategiesToImproveUX.Contains(s)))
            context.SkippedValidationStrategiesToImproveUX.Add(improvement);

        return true;
    }

    /// <summary>
    ///     Whether a failed back-side step can be waived. Everything is waivable when the settings ask for
    /// it; otherwise (including when the settings are missing) only the back-side steps listed below are.
    /// </summary>
    private static bool isWaivableOnBackAttemptExhaustion(
        FaceTecIdScanValidationStepResult validation, FaceTecIdScanValidationContext context)
    {
        // Missing settings count as false, so only the step list below applies.
        if ((context.Settings?.WaiveAllBackChecksOnAttemptExhaustion) ?? false)
            return true;

        return validation.Step switch

        {
            FaceTecIdScanValidationSteps.BackTemplateMatching => true,
            FaceTecIdScanValidationSteps.MrzIntegrity => true,
            FaceTecIdScanValidationSteps.BackAuthenticity => true,
            FaceTecIdScanValidationSteps.BackQuality => true,

            // Names with several parts may not match the MRZ as read by OCR. MRZ corroboration is only
            // waived when there is no MRZ data or the name is the sole cause of the failure.
            FaceTecIdScanValidationSteps.MrzCorroboration =>
                context.MrzData == null || onlyTheNameFailedToCorroborate(validation),

            // Back-side corroboration is only waived when no date of expiration is known for the document.
            FaceTecIdScanValidationSteps.BackCorroboration => context.CurrentFields?.DateOfExpiration == null,

            _ => false,
        };
    }

    /// <summary>
    ///     Whether the MRZ corroboration failure is caused only by the expected MRZ name.
    /// </summary>
    private static bool onlyTheNameFailedToCorroborate(FaceTecIdScanValidationStepResult validation)
        => validation.PossibleImprovements.Count > 0 &&
           validation.PossibleImprovements.Keys
               .All(s => s == FaceTecIdScanValidationStrategies.ExpectedMrzName);

    /// <summary>
    ///     Union of the validation steps that any of the given strategies applies to.
    /// </summary>
    public IReadOnlyCollection<FaceTecIdScanValidationSteps> GetStepsCoveredBy(
        IEnumerable<FaceTecIdScanValidationStrategies> keys)
    {
        // The HashSet removes steps shared by several strategies. A null key sequence gives an
        // empty result, and keys with no registered strategy are ignored.
        var steps = new HashSet<FaceTecIdScanValidationSteps>();
        foreach (FaceTecIdScanValidationStrategies key in keys ?? [])
            if (strategies.TryGetValue(key, out FaceTecIdScanValidationStrategy strategy))
                foreach (FaceTecIdScanValidationSteps step in strategy.ApplicableSteps)
                    steps.Add(step);
        return steps;
    }

    /// <summary>
    ///     Returns the validation results of a decision, each with whether its step is among
    /// <paramref name="waivedSteps" />.
    /// </summary>
    public static IdScanSideValidationReportData BuildSideValidationReportData(
        FaceTecIdScanDecisionMetadata decision,
        IReadOnlyCollection<FaceTecIdScanValidationSteps> waivedSteps)
    {
        // A missing decision yields no report data.
        if (decision == null)
            return null;

        return new IdScanSideValidationReportData
        {
            Steps = (decision.Validations ?? []).ConvertAll(validation => new IdScanStepValidationReportData
            {
                Step = validation.Step,
                Passed = validation.Passed,
                Waived = waivedSteps?.Contains(validation.Step) == true
            })
        };
    }

    /// <summary>
    /// Scores one step as the weighted mean of the contributions of the strategies that apply to
    /// it, and appends the result to context.Validations. With weights 2 and 1 and contributions 1
    /// and 0, the score is (1×2 + 0×1) / 3 ≈ 0.67, and the second strategy is recorded with a
    /// possible improvement of 1.
    /// </summary>
    private FaceTecIdScanValidationStepResult computeStepValidation(
        FaceTecIdScanValidationSteps step,
        FaceTecIdScanValidationStepSettings stepSettings,
        FaceTecIdScanValidationContext context)
    {

        // Null settings or an empty weight map mean every applicable strategy weighs one.
        bool weightedImportance = (stepSettings?.Weights) != null && stepSettings.Weights.Count > 0;

        Dictionary<FaceTecIdScanValidationStrategies, double> possibleImprovements = new();

        double weightedContribution = 0d;

        double totalPossibleContribution = 0d;


        foreach ((FaceTecIdScanValidationStrategies strategyKey, FaceTecIdScanValidationStrategy strategyTarget) in
                 this.strategies)
        {
            if (strategyTarget.AppliesTo(step))
            {

                // Once any weights are configured, a strategy missing from them gets 0 and is
                // skipped, so it cannot lower the score.
                double weight = weightedImportance ? stepSettings.Weights.GetValueOrDefault(strategyKey) : 1; // without weights, every strategy weighs one

                if (weight < 0)
                {
                    this._logger.LogWarning(
                        "Negative weight {Weight} configured for ID-scan fuzzy parameter {Parameter}; it will be ignored.",
                        weight, strategyKey);

                    continue;
                }

                if (weight == 0) // no need to compute whatever it is worth but 0
                    continue;

                double strategyContribution = strategyTarget.ComputeContribution(context);

                // A NotApplicable result (-1) adds nothing to either the numerator or the
                // denominator, so it neither raises nor lowers the score.
                if (strategyContribution < 0)
                    continue; // not applicable

                totalPossibleContribution += weight;

                weightedContribution += strategyContribution * weight;

                // Each strategy key appears once in the dictionary, so Add cannot hit a duplicate
                // key here. The value is the weight lost by this strategy.
                if (strategyContribution < 1)
                    possibleImprovements.Add(strategyKey, weight * (1 - strategyContribution));

            }
        }


        // When no strategy counted, because all were skipped, not applicable or zero-weighted, the
        // score is 1 rather than a division by zero. Null step settings give a pass threshold of
        // 0.
        FaceTecIdScanValidationStepResult validationStepResult = new()
        {
            Step = step,
            Score = totalPossibleContribution <= 0 ? 1 : weightedContribution / totalPossibleContribution,
            PassThreshold = stepSettings?.PassThreshold ?? 0,
            PossibleImprovements = possibleImprovements
        };

        context.Validations.Add(validationStepResult);

        return validationStepResult;

    }
}


/// <summary>
///     Computes one validation's contribution (0..1) to the step it applies to, based on the
/// FaceTec ID scan response in
/// <see cref="FaceTecIdScanValidationContext.AttemptData" />.
/// </summary>
public abstract class FaceTecIdScanValidationStrategy
{
    /// A strategy that has nothing to add for its step on this scan contributes <see cref="NotApplicable" />,
    /// which is excluded from the weighted aggregation – its weight isn't counted at all.
    public const double
        Favourable = 1,
        Unfavourable = 0,
        NotApplicable = -1;

    /// The steps this strategy contributes to.
    public abstract IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps { get; }

    /// Computes the score.
    public abstract double ComputeContribution(
        FaceTecIdScanValidationContext ctx);


    /// <summary>
    /// Virtual so that a strategy can decide applicability by something other than its
    /// ApplicableSteps list.
    /// </summary>
    public virtual bool AppliesTo(FaceTecIdScanValidationSteps step) => ApplicableSteps.Contains(step);
} 




/// <summary>
///     Contributes keeping the step passable only when FaceTec's Full ID check reports the whole ID
/// document was detected in <see cref="FaceTecIdScanValidationContext.AttemptData" />.
/// </summary>
public class FaceTecIdScanFullIdStatusStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontQuality,
    ];

    /// <summary>
    /// Any status other than FULL_ID_DETECTED is unfavourable. This strategy never returns
    /// NotApplicable.
    /// </summary>
    public override double ComputeContribution(FaceTecIdScanValidationContext ctx) 
        => (ctx.AttemptData.FullIDStatus) == FaceTecV10FullIDStatus.FULL_ID_DETECTED ? 1d : 0;
}


/// <summary>
///     Contributes keeping the step passable only when FaceTec judged the document's face photo to be
/// likely original. <see cref="FaceTecV10FaceOnDocumentStatus.OCR_TEMPLATE_DOES_NOT_SUPPORT_DETECTION" />
/// is not applicable; any other status, or none, is unfavourable.
/// </summary>
public class FaceTecIdScanFaceOnDocumentStatusStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontAuthenticity,
    ];

    public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
    {
        return ctx.AttemptData.FaceOnDocumentStatus switch
        {
            FaceTecV10FaceOnDocumentStatus.LIKELY_ORIGINAL_FACE => 1d,
            FaceTecV10FaceOnDocumentStatus.OCR_TEMPLATE_DOES_NOT_SUPPORT_DETECTION => NotApplicable,
            _ => 0d
        };
    }
}


/// <summary>
///     Contributes keeping the step passable only when FaceTec judged the text on the document
/// to be likely original. Defined on both sides.
/// </summary>
public class FaceTecIdScanTextOnDocumentStatusStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontAuthenticity,
        FaceTecIdScanValidationSteps.BackAuthenticity,
    ];

    public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
    {
      // There is no NotApplicable case, so any status other than LIKELY_ORIGINAL_TEXT counts fully
      // against the Authenticity step on either side.
      return ctx.AttemptData.TextOnDocumentStatus == FaceTecV10TextOnDocumentStatus.LIKELY_ORIGINAL_TEXT ? 1d : 0;
    }
}


/// <summary>
///     Contributes keeping the MRZ Integrity step passable when FaceTec read the MRZ successfully.
/// It is not applicable when the template specifies no MRZ; any other status is unfavourable.
/// </summary>
public class FaceTecIdScanMrzStatusStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.MrzIntegrity,
    ];

    /// <summary>
    /// For a one-sided document this also runs during the front check, because MrzIntegrity is
    /// computed there as well.
    /// </summary>
    public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
        => ctx.AttemptData.MrzStatus switch
        {
            FaceTecV10MrzStatus.SUCCESS => 1d,
            FaceTecV10MrzStatus.NO_MRZ_SPECIFIED_BY_TEMPLATE => NotApplicable,
            _ => 0d
        };
}

/// <summary>
///     Contributes keeping a step passable depending on whether FaceTec detected the document's
/// watermark and hologram. Covered by the Authenticity steps of both sides.
/// </summary>
public class FaceTecIdScanWatermarkAndHologramStatusStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontAuthenticity,
        FaceTecIdScanValidationSteps.BackAuthenticity,
    ];

    public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
    {
        return ctx.AttemptData.WatermarkAndHologramStatus switch
        {
            FaceTecV10WatermarkAndHologramStatus.DETECTED => Favourable,
            FaceTecV10WatermarkAndHologramStatus.NOT_AVAILABLE => NotApplicable,
            _ => Unfavourable
        };
    }
}

/// <summary>
///     Contributes keeping a step passable only when FaceTec found the ID without a quality issue.
/// Defined on the Quality steps of both sides.
/// </summary>
public class FaceTecIdScanIdFoundWithoutQualityIssueStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontQuality,
        FaceTecIdScanValidationSteps.BackQuality,
    ];

    public override double ComputeContribution(FaceTecIdScanValidationContext ctx) 
        => ctx.AttemptData.IdFoundWithoutQualityIssueDetected == true ? 1d : 0d;
}


/// <summary>
///     Contributes keeping the step passable only when FaceTec found the ID's face photo
/// without a quality issue.
/// </summary>
public class FaceTecIdScanIdFacePhotoFoundWithoutQualityIssueStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontQuality,
    ];

    public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
        => ctx.AttemptData.IdFacePhotoFoundWithoutQualityIssueDetected == true ? 1d : 0d;
}

/// <summary>
///     Contributes keeping the step passable only when the scan was not conducted in Universal ID mode.
/// Defined on the front Quality step.
/// </summary>
public class FaceTecIdScanIsUniversalIdModeStrategy : FaceTecIdScanValidationStrategy
{
    public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps => [
        FaceTecIdScanValidationSteps.FrontQuality,
    ];

    /// <summary>
    /// Here a null flag is favourable: only an explicit true lowers the front Quality score.
    /// </summary>
    public override double ComputeContribution(FaceTecIdScanValidationContext ctx) => ctx.AttemptData.IsUniversalIDMode == true ? 0d : 1d;
}
