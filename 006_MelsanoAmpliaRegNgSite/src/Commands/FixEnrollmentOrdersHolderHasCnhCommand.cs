/*
 * Fills in the unknown licence flag on enrollment orders. For each order it first reuses a true
 * flag from any other order whose holder has the same CPF. Only when no such order exists does it
 * call the Serpro PF basic validation with the holder's CPF, name and birth date. The constructor
 * chooses the OnEntry save strategy of the batch base class.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Classes;
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.Validation;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("fix-enrollment-orders-holder-has-cnh", "Fix enrollment orders holder has cnh")]
public class FixEnrollmentOrdersHolderHasCnhCommand: BatchCommand<BrazilOrder>
{

	private readonly AppDbContext dbContext;
	private readonly ISerproService serproService;

	public FixEnrollmentOrdersHolderHasCnhCommand(AppDbContext dbContext, ISerproService serproService):base(dbContext)
	{
		CommonArgs.SaveChangesStrategy = SaveChangesStrategies.OnEntry;
		
		this.dbContext = dbContext;
		this.serproService = serproService;
	}

	/// <summary>
	/// Enrollment orders whose holder licence flag is unknown.
	/// </summary>
	protected override IQueryable<BrazilOrder> GetQuery()
	{
		var enrollmentCode = NorletraPSBioOperationTypes.Enrollment.GetCode();
		return dbContext.BrazilOrders.Include(o => o.Holder).Where(o => o.HolderHasCnh == null && o.NorletraPSBioOperationCode == enrollmentCode);
	}

	protected override async Task RunEntryAsync(BrazilOrder order)
	{
		// Only orders already marked true are looked up, so a holder whose earlier result was
		// false still goes to Serpro. The cast is needed to reach Cpf, which Holder exposes only
		// through BrazilHolder.
		var orderInDb = await dbContext.BrazilOrders
			.Include(o => o.Holder)
			.Where(o =>
				o.HolderHasCnh == true &&
				o.Holder is BrazilHolder &&
				((BrazilHolder)o.Holder).Cpf == order.TypedHolder.Cpf
			)
			.FirstOrDefaultAsync();

		if (orderInDb != null)
		{
			order.HolderHasCnh = orderInDb.HolderHasCnh;
			return;
		}

		var serproResult = await serproService.ValidatePfBasicaV4Async(new PFBasicaV4Input
		{
			Cpf = order.TypedHolder.Cpf,
			Validacao = new PFBasicaValidation()
				{
					Nome = order.TypedHolder.FullName,
					DataNascimento = order.TypedHolder.BirthDate
				}
				
		});
		// Setting a definite value from the Serpro result takes the order out of the GetQuery
		// filter, which selects only null flags.
		order.HolderHasCnh = serproResult.Result.CNHExiste;
	}
}
