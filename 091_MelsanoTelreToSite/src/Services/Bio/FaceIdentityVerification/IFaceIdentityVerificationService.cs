/*
 * Face identity verification over bio sessions; both methods accept only a BioSession type that
 * also implements IFaceIdentityVerificationSession, and processing also takes a subscription and a
 * face image blob.
 */
using System.Threading.Tasks;

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;

public interface IFaceIdentityVerificationService
{
    void PrepareSession<T>(T session) where T : BioSession, IFaceIdentityVerificationSession;
    Task ProcessFaceIdentityVerificationAsync<T>(Subscription sub, T session, BlobModel faceImage) where T : BioSession, IFaceIdentityVerificationSession;
}
