/*
 * Action filter that is given a transaction type per action and checks that type's limit through
 * TransactionLimitingService before the action may run.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Filters
{
	public class TransactionLimitingAttribute : ActionFilterAttribute
	{
		private TransactionTypesV2 transactionType;

		public TransactionLimitingAttribute(TransactionTypesV2 type)
		{
			this.transactionType = type;
		}

		public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			var transactionLimitingService = context.HttpContext.RequestServices.GetRequiredService<TransactionLimitingService>();
			// The check runs before next(), so an exception from it keeps the action from
			// executing.
			await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);
		    await next();
		}
	}
}
