/*
 * Lets a signed-in user list, rename and remove their devices, and log out the device they are
 * calling from. Each action first calls CheckUserDeviceAsync with true to resolve the caller's
 * user, and for logout also the device. The action then works through the repository or
 * DeviceService using that user.
 */
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

[ApiController]
[Route("api/devices")]
public class DevicesController : BusinessController
{
  private readonly ModelConverter mc;
  private readonly ExceptionBuilder exception;
  private readonly UserRepository userRepository;
  private readonly DeviceRepository deviceRepository;
  private readonly DeviceService deviceService;

  public DevicesController(
    ModelConverter mc,
    ExceptionBuilder exception,
    BusinessService businessService,
    UserRepository userRepository,
    DeviceRepository deviceRepository,
    DeviceService deviceService) : base(businessService)
  {
    this.mc = mc;
    this.exception = exception;
    this.userRepository = userRepository;
    this.deviceRepository = deviceRepository;
    this.deviceService = deviceService;
  }

  [HttpGet]
  public async Task<List<DeviceModel>> List()
  {
    User user;
    (user, _) = await BusinessService.CheckUserDeviceAsync(Request, true);

    // Devices are selected only by the caller's user id, so the list never includes another user's
    // devices.
    List<Device> devices = await deviceRepository.SelectByUserIdWithPairedCertificatesAsync(user.Id);
    return devices.ConvertAll(d => mc.ToModel(d));
  }

  [HttpPut("{id}")]
  public async Task<DeviceModel> Rename(Guid id, DeviceUpdateData data)
  {
    User user;
    (user, _) = await BusinessService.CheckUserDeviceAsync(Request, true);

    Device device = await deviceService.UpdateDeviceAsync(user, id, data);
    return mc.ToModel(device);
  }

  [HttpDelete("{id}")]
  public async Task Delete(Guid id)
  {
    (User user, _) = await BusinessService.CheckUserDeviceAsync(Request, true);
    // The lookup gets both the caller's user id and the route id, which ties the device to be
    // deleted to the caller's account.
    Device deviceToDelete = await deviceRepository.SelectUserDeviceByIdRequiredAsync(user.Id, id);

    // The device record goes first, and the tokens issued to it for the user's subject are revoked
    // afterwards.
    await deviceService.DeleteDeviceAsync(deviceToDelete, false);
    await deviceService.RevokeTokensAsync(user.Subject, deviceToDelete, true);
  }

  [HttpPost("logout")]
  public async Task Logout()
  {
    (User user, Device device) = await BusinessService.CheckUserDeviceAsync(Request, true);
    // Logout acts on the device resolved from the request, not on a route id. It deletes only that
    // device's OTP clients and keeps the device record, then revokes its tokens.
    await deviceService.DeleteDeviceOtpClientsAsync(device, false);
    await deviceService.RevokeTokensAsync(user.Subject, device, true);
  }

}
