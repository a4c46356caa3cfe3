/*
 * Records which document a centralized ticket came from and who generated it.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

public class CentralizedTicketOrigin
{
	public Guid DocumentId { get; set; }
	public string? OperatorEmail { get; set; }
	public Guid? GeneratedByUserId { get; set; }
	public Guid? GeneratedByApplicationId { get; set; }
}
