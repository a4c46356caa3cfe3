/*
 * Returns the CA service that acts for a given CA entity.
 */
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site.Services
{
	public interface ICAServiceFactory
	{
		ICAService GetService(CA ca);
	}
}
