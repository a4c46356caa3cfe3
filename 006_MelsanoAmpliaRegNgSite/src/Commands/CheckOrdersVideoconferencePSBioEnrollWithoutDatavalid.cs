/*
 * Checks holders of Brazilian orders that had at least one video conference and whose stored PSBio
 * operation code is Enrollment. For each order, the holder's Cpf, full name and birth date go to
 * the Serpro PF Basica V4 validation, and an event records the returned CNHExiste value. The base
 * loop saves after each order.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.Validation;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("check-orders-videoconference-ps-bio-enroll-without-datavalid", "Check orders videoconference PSBio enroll without datavalid")]
public partial class CheckOrdersVideoconferencePSBioEnrollWithoutDatavalid : BatchCommand<BrazilOrder>
{
  private readonly ISerproService serproService;
  private readonly EntitiesRepository entitiesRepository;

  public CheckOrdersVideoconferencePSBioEnrollWithoutDatavalid(
    AppDbContext dbContext,
    ISerproService serproService,
    EntitiesRepository entitiesRepository)
    : base(dbContext)
  {
    CommonArgs.SaveChangesStrategy = SaveChangesStrategies.OnEntry;
    this.serproService = serproService;
    this.entitiesRepository = entitiesRepository;
  }
  
  /// <summary>
  /// Brazilian orders with a video conference whose PSBio operation was an enrollment.
  /// </summary>
  protected override IQueryable<BrazilOrder> GetQuery()
  {
    var enrollmentCode = NorletraPSBioOperationTypes.Enrollment.GetCode();
    // Holder is eager-loaded with each page of orders.
    return DbContext.BrazilOrders.Include(o => o.Holder).Where(o => o.VideoConferences.Any() && o.NorletraPSBioOperationCode == enrollmentCode);
  }

  protected override async Task RunEntryAsync(BrazilOrder order)
  {
    var result = await serproService.ValidatePfBasicaV4Async(new PFBasicaV4Input()
    {
      Cpf = order.TypedHolder.Cpf,
      Validacao = new PFBasicaValidation()
      {
        Nome = order.TypedHolder.FullName,
        DataNascimento = order.TypedHolder.BirthDate
      }
    });
    
    // A missing Result throws. The base loop counts that as an error and undoes this order's
    // pending changes, so no event is stored for it.
    if (result.Result == null)
    {
      throw new ArgumentNullException($"Failed to resolve order {order.Id}");
    }
    
    entitiesRepository.AddEvent(null, EventTypes.ValidatePfCadastroV3AfterVideoconferenceCallEnded, order, $"CNH exists: {result.Result.CNHExiste}");
  }
}
