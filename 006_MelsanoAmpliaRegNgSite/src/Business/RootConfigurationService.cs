/*
 * Reads the single stored root configuration and overwrites its three liveness types from a
 * request.
 */
using Melsano.AmpliaRegNg.Api.RootConfiguration;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Business;

public class RootConfigurationService
{
	private readonly AppDbContext dbContext;
	public RootConfigurationService(AppDbContext dbContext)
	{
		this.dbContext = dbContext;
	}

	public async Task<RootConfiguration?> GetAsync()
	{
		// Looks up the fixed key; null means no row has been stored yet.
		return await this.dbContext.RootConfigurations.FindAsync(RootConfiguration.FixedId);
	}

	public async Task UpdateAsync(RootConfiguration config, RootConfigurationRequest request)
	{
		config.PresentialLivenessType = request.PresentialLivenessType;
		config.VideoconferenceLivenessType = request.VideoconferenceLivenessType;
		config.PreValidationLivenessType = request.PreValidationLivenessType;
		// Saves only entities this context tracks, so config should come from GetAsync on this
		// service.
		await this.dbContext.SaveChangesAsync();
	}
}
