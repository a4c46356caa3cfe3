/*
 * Reads and creates document mark rows through the EF Core context. Lookup by id throws an API
 * error when the row is missing. Listing by document either loads untracked marks with only the
 * sign-rule user's id pulled in, or filters tracked marks by optional flags. Pre-positioned marks
 * are built in memory: zero sizes are filled from the visual-representation config and a missing
 * signature page becomes page 1. They are not added to the context.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentMarkRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;

	private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;

	public DocumentMarkRepository(AppDbContext dbContext, ExceptionBuilder exception, IOptions<VisualRepresentationConfig> visualRepresentationConfig)
	{
		this.dbContext = dbContext;
		this.exception = exception;
		this.visualRepresentationConfig = visualRepresentationConfig;
	}

	public async Task<DocumentMark> SelectByIdAsync(Guid id)
	{
		DocumentMark suspect = await dbContext.DocumentMarks.FirstOrDefaultAsync((DocumentMark sr) => sr.Id == id);
		// A missing id becomes an API error carrying documentMarkId, so callers never receive
		// null.
		return suspect ?? throw exception.Api(ErrorCodes.documentMarkNotFound, new
		{
			documentMarkId = id
		});
	}

	public async Task<List<DocumentMark>> SelectDocumentMarksAsync(Guid documentId)
	{
		// The projection reads only UserId from the related SignRuleUser instead of loading that
		// entity, and AsNoTracking leaves the returned marks untracked.
		var items = await dbContext.DocumentMarks
			.Where(dm => dm.DocumentId == documentId)
			.Select(dm => new
			{
				Mark = dm,
				UserId = dm.SignRuleUser != null ? (Guid?)dm.SignRuleUser.UserId : null
			})
			.AsNoTracking()
			.ToListAsync();

		var result = new List<DocumentMark>();

		foreach (var item in items)
		{
			if (item.UserId.HasValue)
			{
				// Builds a minimal SignRuleUser from the foreign key and the projected UserId,
				// leaving its other fields at their defaults; the ! relies on SignRuleUserId being
				// set whenever a user was found.
				item.Mark.SignRuleUser = new SignRuleUser { Id = item.Mark.SignRuleUserId!.Value, UserId = item.UserId.Value };
			}

			result.Add(item.Mark);
		}

		return result;
	}


	/// <summary>
	/// Each null filter is skipped, so passing none returns every mark of the document;
	/// isPrePositioned true with the others null returns only pre-positioned marks, and these
	/// results are tracked.
	/// </summary>
	public async Task<List<DocumentMark>> SelectByDocumentIdAsync(Guid documentId, bool? isPrePositioned = null, bool? isReadyToBeStamped = null, bool? isStampedOnCMS = null)
	{
		var query = dbContext.DocumentMarks
			.Where(dm => dm.DocumentId == documentId);

		if (isPrePositioned.HasValue)
		{
			query = query.Where(dm => dm.IsPrePositioned == isPrePositioned.Value);

		}

		if (isReadyToBeStamped.HasValue)
		{
			query = query.Where(dm => dm.IsReadyToBeStamped == isReadyToBeStamped.Value);

		}

		if (isStampedOnCMS.HasValue)
		{
			query = query.Where(dm => dm.IsStampedOnCMS == isStampedOnCMS.Value);

		}
		var list = await query.ToListAsync();

		return list;
	}

	private double getMarkSizeOrDefault(DocumentMarkType type, double val, bool isWidth)
	{
		// Only an exact zero triggers a default, and only for the three listed types; for example
		// a Signature with width 0 gets SignatureWidthPagePoints, while any other type keeps 0.
		if (val == 0)
		{
			var c = visualRepresentationConfig.Value;
			switch (type)
			{
				case DocumentMarkType.Signature:
					return isWidth ? c.SignatureWidthPagePoints : c.SignatureHeightPagePoints;
				case DocumentMarkType.SignatureInitials:
					return isWidth ? c.SignatureInitialsWidthPagePoints : c.SignatureInitialsHeightPagePoints;
				case DocumentMarkType.AuthenticationStamp:
					return isWidth ? c.AuthenticationStampWidthPagePoints : c.AuthenticationStampHeightPagePoints;
			}
		}

		return val;
	}

	private int? getMarkDefaultPageNumber(DocumentMarkType type, int? val)
	{
		// Only Signature marks default to page 1; other types keep a null page.
		if (!val.HasValue && type == DocumentMarkType.Signature)
		{
			return 1;
		}

		return val;
	}

	public List<DocumentMark> CreatePrePositioned(Guid documentId, List<PrePositionedDocumentMarkModel> prePositionedMarks)
	{
		var result = prePositionedMarks?.ConvertAll(p => new DocumentMark
		{
			Type = p.Type,
			IsPrePositioned = true,
			TopLeftX = p.TopLeftX,
			TopLeftY = p.TopLeftY,
			Width = getMarkSizeOrDefault(p.Type, p.Width, true),
			Height = getMarkSizeOrDefault(p.Type, p.Height, false),
			PageNumber = getMarkDefaultPageNumber(p.Type, p.PageNumber),
			DocumentId = documentId,
			FontSize = p.FontSize
		});

		// A null input list yields an empty list rather than null.
		return result ?? new();
	}
}
