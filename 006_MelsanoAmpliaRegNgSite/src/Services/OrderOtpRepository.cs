using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Provides access to the otp table.
/// </summary>
public class OrderOtpRepository : IOrderOtpRepository {
	private AppDbContext dbContext;

	/// <summary>
	/// Instantiates a <see cref="OrderOtpRepository"/>.
	/// </summary>
	public OrderOtpRepository(AppDbContext dbContext) {
		this.dbContext = dbContext;
	}

	/// <summary>
	/// Fetches the last <see cref="OrderOtp"/> by orderId and purpose.
	/// </summary>
	public async Task<OrderOtp?> GetLastAsync(Guid orderId, OtpPurposes purpose) {
		// The newest row by CreationDate wins, so older codes for the same order and purpose are
		// ignored. The result is null when none exist. The purpose is compared by its stored code (Purpose is not mapped).
		var purposeCode = EnumEncoding.GetCode(purpose);
		return await dbContext.OrderOtps
			.Where(o => o.OrderId == orderId && o.PurposeCode == purposeCode)
			.OrderByDescending(o => o.DateCreatedUtc)
			.FirstOrDefaultAsync();
	}
}
