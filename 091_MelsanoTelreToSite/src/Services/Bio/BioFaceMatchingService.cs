/*
 * Turns face-comparison outcomes into similarity figures and bands, and runs 2D-2D and 3D-2D
 * comparisons through the FaceTec matching service. Classify picks the comparison kind from which
 * of the two references carry a face map, and MatchAsync uses that kind unless the caller forces
 * one. MatchAsync sends the request and folds a possibly null response into a FaceMatchResult,
 * with each image status tied to the reference side or the probe side. MatchFacesAsync runs a
 * forced 2D-2D comparison, optionally saves the shared database context, and then turns the result
 * into a similarity or a failure code.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioFaceMatchingService
{
	private AppDbContext _dbContext;

	private FaceTecFaceMatchingService _faceTecFaceMatchingService;

	public BioFaceMatchingService(
		AppDbContext dbContext,
		FaceTecFaceMatchingService faceTecFaceMatchingService)
	{
		_dbContext = dbContext;
		_faceTecFaceMatchingService = faceTecFaceMatchingService;
	}

	/// <summary>
	/// Maps a level on the 3D scale to a similarity. For example, level 5 gives 0.6348 and level 8
	/// gives 0.9522. Levels of 0 or below give 0, and any level of 9 or higher gives 0.9999.
	/// </summary>
	private static float faceTecMatch3d2dLevelToSimilarity(int matchLevel)
	{
		float num;
		switch (matchLevel)
		{
		case 1:
			num = 0.3174f;
			break;
		case 2:
			num = 0.3805f;
			break;
		case 3:
			num = 0.4283f;
			break;
		case 4:
			num = 0.4761f;
			break;
		case 5:
			num = 0.6348f;
			break;
		case 6:
			num = 0.7935f;
			break;
		case 7:
			num = 0.9044f;
			break;
		case 8:
			num = 0.9522f;
			break;
		default:
			num = ((matchLevel < 9) ? 0f : 0.9999f);
			break;
		}
		return num;
	}

	/// <summary>
	/// Maps a level on the 2D-2D scale to a similarity, for example level 4 to 0.8. Any level
	/// outside 1 to 6, including 0 and negative levels, gives 0.
	/// </summary>
	private static float faceTecMatch2d2dLevelToSimilarity(int matchLevel)
	{
		return matchLevel switch
		{
			6 => 0.99f, 
			5 => 0.9f, 
			4 => 0.8f, 
			3 => 0.5f, 
			2 => 0.3f, 
			1 => 0.2f, 
			_ => 0f, 
		};
	}

	/// <summary>
	/// The similarity a provider's match level stands for: the FaceTec 3D scales for the 3D
	/// matches (FaceTec 3D-3D and 3D-2D, and the FortFace liveness-and-match), the 2D-2D scale for
	/// FaceTec 2D-2D.
	/// </summary>
	public static float ToSimilarity(FaceAuthenticationProviders provider, int matchLevel)
	{
		// The Both value also uses the 3D-2D table. Any provider that is not listed throws instead
		// of getting a default similarity.
		return provider switch
		{
			FaceAuthenticationProviders.FaceTecMatch3d3d or FaceAuthenticationProviders.FaceTecMatch3d2d or FaceAuthenticationProviders.FortFace or FaceAuthenticationProviders.Both
				=> faceTecMatch3d2dLevelToSimilarity(matchLevel),
			FaceAuthenticationProviders.FaceTecMatch2d2d => faceTecMatch2d2dLevelToSimilarity(matchLevel),
			_ => throw new NotSupportedException($"No similarity scale for face authentication provider {provider}"),
		};
	}

	/// <summary>
	/// Bands of similarity shown to reviewers: 0 is None, then Low, Medium (0.6), High (0.9) and
	/// VeryHigh (0.99).
	/// </summary>
	public static SimilarityLevels ToSimilarityLevel(float similarity)
	{
		// The thresholds are checked from the highest down, so the first band that is reached
		// wins. For example, 0.6348 is Medium, 0.3174 is Low, and 0 or any negative value is None.
		if (similarity >= 0.99f) return SimilarityLevels.VeryHigh;
		if (similarity >= 0.9f) return SimilarityLevels.High;
		if (similarity >= 0.6f) return SimilarityLevels.Medium;
		if (similarity > 0f) return SimilarityLevels.Low;
		return SimilarityLevels.None;
	}

	/// <summary>
	/// Both references have a face map: 3D-3D. Neither has one: 2D-2D. Exactly one has one: 3D-2D,
	/// whichever side that is.
	/// </summary>
	public static FaceMatchingTypes Classify(LoadedFaceReference reference, LoadedFaceReference probe)
	{
		bool num = reference.FaceTecFaceMapBytes != null;
		bool flag = probe.FaceTecFaceMapBytes != null;
		FaceMatchingTypes result;
		if (num && flag)
		{
			result = FaceMatchingTypes.Match3d3d;
		}
		else
		{
			if (!num && !flag)
			{
				return FaceMatchingTypes.Match2d2d;
			}
			result = FaceMatchingTypes.Match3d2d;
		}
		return result;
	}

	public async Task<FaceMatchResult> MatchAsync(LoadedFaceReference reference, LoadedFaceReference probe, int minMatchLevel, bool lowQuality, FaceMatchingTypes? matchType = null)
	{
		// A caller-supplied type skips classification. Any type other than 3D-2D or 2D-2D falls
		// through to the default case and throws.
		switch (matchType ?? Classify(reference, probe))
		{
		case FaceMatchingTypes.Match3d2d:
		{
			// The side that has the map is sent as the face map, and the image content comes from
			// the other side. For this to work, the image side must have Image loaded.
			bool isReferenceMap = reference.FaceTecFaceMapBytes != null;
			LoadedFaceReference face = (isReferenceMap ? reference : probe);
			LoadedFaceReference image = (isReferenceMap ? probe : reference);
			FaceTecMatch3d2dFacePortraitResponse faceTecMatch3d2dFacePortraitResponse = await _faceTecFaceMatchingService.ProcessMatch3d2dAsync(new FaceTecServerMatch3d2dFacePortraitRequest
			{
				FaceMap = face.FaceTecFaceMapBytes,
				Image = image.Image.Content,
				MinMatchLevel = minMatchLevel
			}, lowQuality);
			// A null response becomes a result that was not processed and did not succeed, with no
			// level and no statuses.
			return new FaceMatchResult
			{
				WasProcessed = faceTecMatch3d2dFacePortraitResponse?.WasProcessed ?? false,
				Success = faceTecMatch3d2dFacePortraitResponse?.Success ?? false,
				MatchLevel = faceTecMatch3d2dFacePortraitResponse?.MatchLevel,
				ReferenceImageStatus = ((!isReferenceMap) ? faceTecMatch3d2dFacePortraitResponse?.ImageProcessingStatusEnumInt : null),
				ProbeImageStatus = ((!isReferenceMap) ? null : faceTecMatch3d2dFacePortraitResponse?.ImageProcessingStatusEnumInt)
			};
		}
		case FaceMatchingTypes.Match2d2d:
		{
			FaceTecMatch2d2dResponse faceTecMatch2d2dResponse = await _faceTecFaceMatchingService.ProcessMatch2d2dAsync(new FaceTecMatch2d2dRequest
			{
				Image0 = reference.Image.Content,
				Image1 = probe.Image.Content,
				MinMatchLevel = minMatchLevel
			}, lowQuality);
			return new FaceMatchResult
			{
				WasProcessed = faceTecMatch2d2dResponse?.WasProcessed ?? false,
				Success = faceTecMatch2d2dResponse?.Success ?? false,
				MatchLevel = faceTecMatch2d2dResponse?.MatchLevel,
				ReferenceImageStatus = faceTecMatch2d2dResponse?.Image0ProcessingStatusEnumInt,
				ProbeImageStatus = faceTecMatch2d2dResponse?.Image1ProcessingStatusEnumInt
			};
		}
		default:
			throw new InvalidOperationException("3d-3d match is handled separately and is not supported by MatchAsync");
		}
	}

	public async Task<FaceMatchingResponse> MatchFacesAsync(LoadedFaceReference face1, LoadedFaceReference face2, bool saveChanges = true)
	{
		// The comparison is always 2D-2D at minimum level 1 and normal quality, whatever the
		// references hold.
		FaceMatchResult match = await MatchAsync(face1, face2, 1, lowQuality: false, FaceMatchingTypes.Match2d2d);
		if (saveChanges)
		{
			// Pending changes on the shared context are saved before the result is inspected, so
			// they are persisted on success and failure alike. A caller that passes false must
			// save them itself.
			await _dbContext.SaveChangesAsync();
		}
		if (match.WasProcessed && match.Success)
		{
			int? matchLevel = match.MatchLevel;
			// A successful comparison must report a level, or the call throws. For example, level
			// 4 yields a similarity of 0.8.
			if (!matchLevel.HasValue)
			{
				throw new InvalidOperationException();
			}
			return new FaceMatchingResponse
			{
				Result = new FaceMatchingResult
				{
					MatchLevel = matchLevel.Value,
					Similarity = faceTecMatch2d2dLevelToSimilarity(matchLevel.Value)
				}
			};
		}
		ImageProcessingStatusEnumInt? referenceImageStatus = match.ReferenceImageStatus;
		ImageProcessingStatusEnumInt faceFoundWithSufficientQuality = ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY;
		// The reference image is checked first, so when both images fail, only the first-image
		// failure is reported. A null status, as from a null response, also counts as a failure.
		if (!(referenceImageStatus == faceFoundWithSufficientQuality))
		{
			return new FaceMatchingResponse
			{
				Failure = FaceMatchingFailures.FirstImageNotADocument
			};
		}
		referenceImageStatus = match.ProbeImageStatus;
		faceFoundWithSufficientQuality = ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY;
		if (!(referenceImageStatus == faceFoundWithSufficientQuality))
		{
			return new FaceMatchingResponse
			{
				Failure = FaceMatchingFailures.SecondImageNotADocument
			};
		}
		// Both images had a face of sufficient quality but the comparison did not succeed. That
		// case has no failure code and throws.
		throw new InvalidOperationException();
	}
}
