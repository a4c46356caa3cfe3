/*
 * Stores and recovers typed ticket data so that a caller holds only a short ticket string.
 * ProtectAsync serializes a DTO to JSON, encrypts the UTF-8 bytes with a data protector and writes
 * them to blob storage under a fresh GUID, which becomes the ticket. DecodeAsync reverses this. A
 * GUID ticket is read back from the blob folder, and any other ticket is taken as the protected
 * bytes themselves in base64url form.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public class BaseTicketProvider
    {

        private readonly IDataProtector dataProtector;
        private readonly ILogger<FlowActionTicketProvider> logger;
        private readonly IBlobStorage<BlobStorageFolders> blobStorage;
        private readonly ExceptionBuilder exceptionBuilder;

        public BaseTicketProvider(IDataProtectionProvider dataProtectionProvider, ILogger<FlowActionTicketProvider> logger, IBlobStorage<BlobStorageFolders> blobStorage, ExceptionBuilder exceptionBuilder)
        {
            // The purpose string ties protection to this class's full name, so renaming or moving
            // the class would make every stored ticket fail to unprotect.
            this.dataProtector = dataProtectionProvider.CreateProtector(typeof(BaseTicketProvider).FullName);
            this.logger = logger;
            this.blobStorage = blobStorage;
            this.exceptionBuilder = exceptionBuilder;
        }

        protected async Task<string> ProtectAsync<T>(T dto, BlobStorageFolders blobStorageFolders = BlobStorageFolders.Tickets) 
        {
            // The GUID text is both the blob name and the ticket the caller receives.
            var id = Guid.NewGuid().ToString();
            var jsonText = JsonConvert.SerializeObject(dto);
            var protectedData = dataProtector.Protect(Encoding.UTF8.GetBytes(jsonText));

            await blobStorage.PutAsync(blobStorageFolders, id, protectedData);
            return id;
        }

        protected async Task<T> DecodeAsync<T>(string ticket, BlobStorageFolders blobStorageFolders = BlobStorageFolders.Tickets)
        {
            try
            {
                // Completed ticket 
                byte[] blobBytes;
                // A ticket that parses as a GUID is looked up in storage; anything else must be
                // the inline base64url payload.
                if (Guid.TryParse(ticket, out Guid ticketId))
                {
                    // Re-formatting the parsed GUID gives the lowercase hyphenated form that
                    // Guid.NewGuid().ToString() produced when the blob was stored. A ticket sent
                    // in uppercase or with braces therefore still finds the same blob name.
                    var bytes = await blobStorage.GetAsync(blobStorageFolders, ticketId.ToString());
                    blobBytes = bytes;
                }
                else
                {
                    blobBytes = EngineUtil.ConvertFromBase64UrlString(ticket);
                }

                var protectedData = this.dataProtector.Unprotect(blobBytes);
                var dto = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(protectedData));

                return dto;

            }
            catch (Exception e)
            {
                this.logger.LogError(e, $"Error decoding ticket {ticket}");
                // Every failure is logged and reported to the caller as TicketInvalidOrExpired,
                // whatever its cause: a bad format, a missing blob, an unprotect failure or bad
                // JSON.
                throw exceptionBuilder.Api(ErrorCodes.TicketInvalidOrExpired);
            }
        }


    }
}
