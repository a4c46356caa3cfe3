/*
 * Serves two order-related reads: the active video conference's subtitle file, streamed from blob
 * storage as a WebVTT download, and a CNPJ enterprise query result. The latest stored CNPJ result
 * is reused when one exists and is checked against the order before it is returned.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.People;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.SafClient;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using PhoneNumbers;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business
{
	public partial class OrderService : IOrderService
	{
		public async Task<(Stream stream, string fileName, string contentType)> GetVideoConferenceSubtitlesAsync(
			Order order)
		{
			string fileName;
			var vc = order.ActiveVideoConference;
			// A missing conference and a conference without stored subtitles both report NotFound,
			// so callers cannot tell the two cases apart.
			if (vc == null || vc.SubtitlesStorageId == null) throw new ApiException(ErrorCodes.NotFound, $"The order {order.Id} doesn't have a video conference");
			var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferences, vc.SubtitlesStorageId.Value);
			// The configured base name gets the .vtt extension to match the text/vtt content type
			// returned below.
			fileName = fileNames.Value.VideoConferenceSubtitles + ".vtt";
			return (stream, fileName, "text/vtt");
		}

		public async Task<(QueryCnpjEnterpriseResponse result, CnpjEnterpriseV2Result cnpjEnterpriseResult)> QueryCnpjEnterpriseAsync(
			Order order)
		{
			var brazilOrder = ensureBrazilOrder(order);
			var cnpjEnterpriseResult = await getLatestCnpjEnterpriseQueryResultAsync(order);
			QueryCnpjEnterpriseFailures? fail;
			// With no earlier result, a fresh query runs and its outcome is returned as is,
			// skipping the check below.
			if (cnpjEnterpriseResult == null) return await executeCnpjEnterpriseQueryAsync(order, null);
			fail = checkCnpjEnterpriseQueryResult(cnpjEnterpriseResult, brazilOrder);
			if (fail.HasValue)
			{
				var err = new QueryCnpjEnterpriseResponse();
				err.Failure = fail;
				// When the check fails, the stored result is withheld and only the failure code
				// goes back.
				return (err, null);
			}
			else
			{
				// A stored result that passes the check is returned along with the flag from
				// hasEmptyCorporateStructure.
				return (new QueryCnpjEnterpriseResponse { EmptyCorporateStructure = hasEmptyCorporateStructure(cnpjEnterpriseResult) }, cnpjEnterpriseResult);
			}
		}
	}
}
