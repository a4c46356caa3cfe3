using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business;

// The agent's and the holder's (public) revocation: each started with its request letter generated, then completed.
public partial class OrderService
{
    /// <summary>
    /// The agent's revocation: its letter (reason and description) generated into Temp and its signature
    /// started with the agent's certificate; the session keeps the request and the signer's transfer data.
    /// </summary>
    public async Task<StartAgentRevocationResponse> StartAgentRevokeCertificateAsync(Order order, StartAgentRevocationRequest request)
    {
        validateCanRevoke(order);

        Guid letterId = Guid.NewGuid();
        using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, letterId))
        {
            await documentGenerator.GenerateAgentRevocationLetterAsync(order, stream, request);
        }

        DigestAlgorithmAndValue toSignHash;
        Guid transferDataId;
        using (var letter = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, letterId))
        {
            (toSignHash, transferDataId) = await startPdfSignatureAsync(request.AgentCertificate, letter, requestContext.GetUserAgent().Identifier);
        }

        var (_, state) = apiSessionProvider.CreateAgentRevocationSession(order.Number, request, transferDataId);

        return new StartAgentRevocationResponse
        {
            State = state,
            FileToSign = new FileToSign
            {
                Hash = mc.ToModel(toSignHash),
                File = new FileModel
                {
                    Id = letterId,
                    ContentType = "application/pdf",
                    Location = accessTicketProvider.GetDownloadLink($"/api/pending-revocation-document/{letterId}"),
                    Name = fileNames.Value.RevocationRequestLetter
                }
            }
        };
    }

    /// <summary>
    /// The agent's signature completes the letter, kept as the order's revocation document; the files the
    /// agent attached become the holder's revocation files; the certificate is revoked with the session's
    /// reason.
    /// </summary>
    public async Task CompleteAgentRevokeCertificateAsync(User user, Order order, AgentRevocationSession session, CompleteAgentRevocationRequest request)
    {
        validateCanRevoke(order);

        byte[] signedLetter = await completePdfSignatureAsync(request.Signature, session.TransferDataId);
        Guid documentId = Guid.NewGuid();
        await blobStorage.PutAsync(BlobStorageFolders.AgentRevokeDocuments, documentId, signedLetter);

        foreach (var file in session.Files ?? [])
        {
            var holderFile = new HolderFile
            {
                Id = Guid.NewGuid(),
                Holder = order.Holder,
                FileName = file.Name,
                MimeType = file.ContentType,
                CreationDate = timeProvider.Now,
                Type = HolderFileTypes.Revocation.ToString()
            };
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.HolderFiles, holderFile.Id);
            await dbContext.HolderFiles.AddAsync(holderFile);
        }

        await revokeCertificateAsync(order, session.Reason, session.ReasonDesc, session.Description, user, documentId);
    }

    /// <summary>
    /// The holder's revocation, authenticated by the order number and issue keys as the holder's issuance:
    /// its request letter is generated into Temp (downloaded by the link given) and the session keeps it.
    /// </summary>
    public async Task<StartRevocationResponse> StartPublicRevocationAsync(PublicStartRevocationRequest request)
    {
        var response = new StartRevocationResponse();

        var (authenticationResult, order) = await authenticateSubjectAsync(request);
        if (order is null)
        {
            response.Failure = StartRevocationFailures.AuthenticationFailed;
            return response;
        }
        response.AuthenticationResult = authenticationResult;
        if (!authenticationResult.Success)
        {
            response.Failure = StartRevocationFailures.AuthenticationFailed;
            return response;
        }
        if (order.Status == OrderStatus.Revoked)
        {
            response.Failure = StartRevocationFailures.AlreadyRevoked;
            return response;
        }
        if (!order.IsIssued)
        {
            response.Failure = StartRevocationFailures.NotIssued;
            return response;
        }

        Guid letterId = Guid.NewGuid();
        using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, letterId))
        {
            await documentGenerator.GenerateRevocationRequestLetterAsync(order, stream);
        }

        var (session, state) = apiSessionProvider.CreateRevocationSession(order.Number, letterId);
        response.State = state;
        response.RevocationRequestLetterUrl = accessTicketProvider.GetDownloadLink($"/api/pending-revocations/{letterId}");
        response.ExpiresIn = timeProvider.GetMillisecondsUntil(session.ExpiresOn);
        return response;
    }

    /// <summary>
    /// Completes the holder's revocation of its session's order: the request letter is kept as the order's
    /// revocation document and the certificate is revoked by its holder.
    /// </summary>
    public async Task CompletePublicRevocationAsync(CompleteRevocationRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetRevocationSession(request.State);
        var order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

        validateCanRevoke(order);

        Guid? letterId = null;
        if (session.PendingRequestLetterId != Guid.Empty)
        {
            letterId = Guid.NewGuid();
            await blobStorage.CopyAsync(BlobStorageFolders.Temp, session.PendingRequestLetterId, BlobStorageFolders.RevocationRequestLetters, letterId.Value);
        }

        await revokeCertificateAsync(order, OrderRevocationReasons.RevokedBySubject, null, null, null, letterId);
    }

    private static void validateCanRevoke(Order order)
    {
        if (!order.IsIssued)
        {
            throw new ApiException(ErrorCodes.InvalidOrderStatus, $"Order {order.Id} has no issued certificate to revoke (status {order.Status})");
        }
    }
}
