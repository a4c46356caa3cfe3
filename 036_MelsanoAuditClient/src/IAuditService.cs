/*
 * Declares the audit client operations: starting and completing scans, finding the last scan or a
 * workstation by certificate thumbprint, and creating or finding organizations. Each call accepts
 * a cancellation token and returns the deserialized response model.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Audit.Api;
using Melsano.Audit.Api.Organizations;
using Melsano.Audit.Api.Scans;
using Melsano.Audit.Api.Workstations;

namespace Melsano.Audit.Client
{
    public interface IAuditService
    {
        // Scans
        Task<StartScanResponse> StartScanAsync(StartScanRequest request, CancellationToken cancellationToken = default);
        
        Task<CompleteScanResponse> CompleteScanAsync(CompleteScanRequest request, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// The implementation shown requires a configured API key for this lookup and throws
        /// InvalidOperationException when none is set.
        /// </summary>
        Task<ScanExportModel> SearchLastScanByThumbprint(string certificateThumbprint, 
            CancellationToken cancellationToken = default);
        
        // Workstations
        Task<WorkstationModel> SearchWorkstationByThumbprint(string certificateThumprint, 
            CancellationToken cancellationToken = default);

        // Organizations
        Task<OrganizationModel> CreateOrganization(OrganizationCreateRequest request,
            CancellationToken cancellationToken = default);
        
        Task<OrganizationModel> SearchOrganizationByIdentifier(Guid identifier, CancellationToken cancellationToken = default);
    }
}
