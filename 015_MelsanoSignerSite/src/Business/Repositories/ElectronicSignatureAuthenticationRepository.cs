using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class ElectronicSignatureAuthenticationRepository
{
	private AppDbContext dbContext;

	public ElectronicSignatureAuthenticationRepository(AppDbContext dbContext)
	{
		this.dbContext = dbContext;
	}

	// SELECTS

	/// <summary>
	/// Gets the electronic signature authentication code for the specified user and flow action.
	/// </summary>
	public async Task<ElectronicSignatureAuthenticationCode?> SelectAuthCodeByUserIdAndFlowActionIdAsync(
		Guid userId,
		Guid flowActionId,
		RecipientType recipientType
		)
	{
		// Recipient type is stored as its encoded code, so the filter compares codes, not enum
		// values.
		var recipientTypeCode = EnumEncoding.GetCode(recipientType);

		// Returns the first match or null; if several rows share user, flow action and recipient
		// type, which one comes back is not fixed.
		var authCode = await this.dbContext.ElectronicSignatureAuthenticationCodes
			.FirstOrDefaultAsync(c =>
						c.UserId == userId &&
						c.FlowActionId == flowActionId &&
						c.RecipientTypeCode == recipientTypeCode);

		return authCode;
	}

	/// <summary>
	/// Gets the electronic signature PIX authentication for the specified user and flow action.
	/// </summary>
	public async Task<ElectronicSignaturePixAuthentication?> SelectPixAuthByUserIdAndFlowActionIdAsync(
		Guid userId,
		Guid flowActionId)
	{
		var pix = await this.dbContext.ElectronicSignaturePixAuthentications
			.FirstOrDefaultAsync(ep =>
						ep.UserId == userId &&
						ep.FlowActionId == flowActionId);

		return pix;
	}

	/// <summary>
	/// Same lookup as the flow action variant but keyed by signature batch; returns null when
	/// nothing matches.
	/// </summary>
	public async Task<ElectronicSignatureAuthenticationCode?> SelectAuthCodeByUserIdAndElectronicSignatureBatchIdAsync(
		Guid userId,
		Guid electronicSignatureBatchId,
		RecipientType recipientType
		)
	{
		var recipientTypeCode = EnumEncoding.GetCode(recipientType);

		var authCode = await this.dbContext.ElectronicSignatureAuthenticationCodes
			.FirstOrDefaultAsync(c =>
						c.UserId == userId &&
						c.ElectronicSignatureBatchId == electronicSignatureBatchId &&
						c.RecipientTypeCode == recipientTypeCode);

		return authCode;
	}

	/// <summary>
	/// Gets the electronic signature PIX authentication for the specified user and electronic signature batch.
	/// </summary>
	public async Task<ElectronicSignaturePixAuthentication?> SelectPixAuthByUserIdAndElectronicSignatureBatchIdAsync(
		Guid userId,
		Guid electronicSignatureBatchId)
	{
		var pix = await this.dbContext.ElectronicSignaturePixAuthentications
			.FirstOrDefaultAsync(c =>
						c.UserId == userId &&
						c.ElectronicSignatureBatchId == electronicSignatureBatchId);

		return pix;
	}

	// DELETES

	/// <summary>
	/// Deletes electronic signature authentication codes, PIX authentications and bio sessions for the specified flow action IDs.
	/// </summary>
	public async Task DeleteByFlowActionIdsAsync(List<Guid> flowActionIds)
	{
		// An empty list returns at once, with no queries sent and nothing marked for removal.
		if (flowActionIds.Count == 0)
			return;

		// Get authentication codes for these flow actions
		var authCodes = await this.dbContext.ElectronicSignatureAuthenticationCodes
			.Where(c => c.FlowActionId.HasValue && flowActionIds.Contains(c.FlowActionId.Value))
			.ToListAsync();

		// Get PIX authentications for these flow actions
		var pixAuths = await this.dbContext.ElectronicSignaturePixAuthentications
			.Where(ep => ep.FlowActionId.HasValue && flowActionIds.Contains(ep.FlowActionId.Value))
			.ToListAsync();

		// Get bio sessions for these flow actions
		var bioSessions = await this.dbContext.ElectronicSignatureBioSessions
			.Where(bs => bs.FlowActionId.HasValue && flowActionIds.Contains(bs.FlowActionId.Value))
			.ToListAsync();

		// Removals are only tracked on the context; nothing reaches the database until the caller
		// saves changes.
		this.dbContext.ElectronicSignatureAuthenticationCodes.RemoveRange(authCodes);
		this.dbContext.ElectronicSignaturePixAuthentications.RemoveRange(pixAuths);
		this.dbContext.ElectronicSignatureBioSessions.RemoveRange(bioSessions);
	}

	/// <summary>
	/// Deletes the specified electronic signature authentication code.
	/// </summary>
	public void DeleteCode(ElectronicSignatureAuthenticationCode code)
	{
		this.dbContext.ElectronicSignatureAuthenticationCodes.Remove(code);
	}

	/// <summary>
	/// Deletes the specified PIX authentication.
	/// </summary>
	public void DeletePixAuthentication(ElectronicSignaturePixAuthentication pixAuthentication)
	{
		this.dbContext.ElectronicSignaturePixAuthentications.Remove(pixAuthentication);
	}
}
