/*
 * Removes the stored seal certificate and protected key settings and persists the change, ignoring
 * any arguments.
 */
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("clear-seal-cert", "Clears the seal certificate configuration")]
public class ClearSealCertificateCommand : ICommand
{
  private readonly SettingRepository settingRepository;

  public ClearSealCertificateCommand(SettingRepository settingRepository)
  {
    this.settingRepository = settingRepository;
  }
  
  public async Task RunAsync(List<string> args)
  {
    await settingRepository.ClearAsync("SEAL_CERT");
    await settingRepository.ClearAsync("SEAL_CERT_PROTECTED_KEY");
    // Both keys are cleared before a single save call, and the confirmation is printed only after
    // it.
    await settingRepository.SaveChangesAsync();
    
    Console.WriteLine("Seal certificate configuration cleared.");
  }
}
