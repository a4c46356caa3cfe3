using Melsano.Amplia.Client;
using Melsano.Pki;
using System.Collections.Specialized;
using Certificate = Melsano.Amplia.Client.Certificate;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Integration logic to integrate with Amplia Attribute Certificates.
/// </summary>
public interface IAttributeCertificateIntegrationService {

    /// <summary>
    /// Gets the query parameter used to search Amplia for attribute certificates of the given certificate's subject.
    /// </summary>
    /// <param name="certificate">The subject certificate (whose attribute certificate we're looking for).</param>
    /// <returns>The query parameter.</returns>
    string GetQueryParameter(PKCertificate certificate);

    /// <summary>
    /// Gets which which components of the given metadata are relevant for determining
    /// certificate "suitability".
    /// </summary>
    /// <param name="metadata">All provided metadata, including custom keys.</param>
    /// <returns>An entries collection cotaining the subset of the metadata that is relevant.</returns>
    /// <remarks>
    /// Metadata keys need to be lowercase. Metadata values cannot containt invalid ascii characters.
    /// </remarks>
    NameValueCollection GetSuitabilityRelevantMetadata(NameValueCollection metadata);

    /// <summary>
    /// Determines whether the given certificate (from Amplia) is suitable for the subject certificate
    /// (whose attribute certificate we're looking for).
    /// </summary>
    /// <param name="ampliaCertificate">The certificate (from Amplia) whose suitability we want to determine.</param>
    /// <param name="metadata">
    /// <para>
    /// The entries collection with all provided metadata.
    /// </para>
    /// <para>
    /// Default metadata entries include relevant properties of the certificate subject, for example: "name", "id", "email".
    /// </para>
    /// <para>
    /// Custom entries can also be provided at the integration site.
    /// </para>
    /// </param>
    /// <returns>Whether the certificate is suitable to the subject certificate. (whose attribute certificate we're looking for)</returns>
    /// <remarks>
    /// Metadata keys need to be lowercase. Metadata values cannot containt invalid ascii characters.
    /// </remarks>
    /// <example>
    /// Suppose you're using Melsano TelreTo in order to sign documents, or to serve as an aid to authenticate users, in an application with a relationship with medicine.
    /// You plan to use Amplia Certificates in order to automatically request the proper specialization attribute from the user if the signer is a doctor.
    /// 
    /// This integration guide describes how to request a Specialties Attribute Certificate when there is **only one** user identifiable by the ICP-Brasil ID.
    /// If the corresponding user has more than one specialty defined, each of such specialties will be evaluated (please see 
    /// <a href="/docs/api/specifications/amplia-certificates/#example-datasource-api">this example of a data source</a>)
    /// * If the signer is a doctor...
    ///   1. Search Amplia for suitable Specialties Attribute Certificates of that doctor
    ///       * The certificates are considered suitable if one of the specialties defined...
    ///           - ...is a specialty known to Amplia (in the example above, CRM is listed under specialties of the data source).
    ///           - ...was authorized to the doctor at the moment the document was signed.
    /// 
    ///       * It must not be revoked, expired or emitted by a revoked CA.
    ///       * Active state and valid certification path<br/>
    ///       The certificate has to yield a **3** or **4** from Amplia checks.
    ///       For more details please see [this link](/docs/api/specifications/amplia-certificates/#check-levels).<br/>
    ///       * The ICP-Brasil ID must match (ID in the signer certificate == ID associated with the attribute certificate).<br/>
    ///   2. If there are one or more **suitable** certificates available, then use them
    ///   3. Otherwise, if no suitable certificate is available:
    ///       * Advise the doctor whether the might need to provide an updated document that declares their specialties (sometimes activities, authorizations, etc).
    ///       * Do not include any attribute certificates (since there isn't a suitable one).
    /// </example>
    bool IsSuitable(Certificate ampliaCertificate, NameValueCollection metadata);
}
