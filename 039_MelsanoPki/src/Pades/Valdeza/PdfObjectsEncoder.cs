/*
 * Reads and writes the PAdES Document Security Store (DSS) of a PDF, along with helpers that
 * inspect signatures, form fields, page boxes, color profiles and PDF/A metadata. AddToDss is the
 * write path. It hashes every artifact already in the file, then merges each signature's
 * certificates, CRLs, OCSP responses and custom artifacts into aggregated DSS arrays and
 * per-signature VRI dictionaries, and writes them through the stamper. CreateDssStore and
 * ExtractDss are the read path. They decode every stream referenced from the DSS and its VRI
 * entries, then keep only the CRLs and OCSPs whose stream offset falls inside a signature's byte
 * range. Both paths key artifacts by the SHA-256 hex digest of their uncompressed bytes, so
 * identical content is written and collected once.
 */
namespace Melsano.Pki.Pades.Valdeza
{
    using Melsano.Pki.Cades;
    using Melsano.Pki.Pdf;
    using Melsano.Pki.Stores;
    using Melsano.Pki.Xml;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Ocsp;
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    internal partial class PdfObjectsEncoder
    {
        /// <summary>
        /// Maps each aggregated DSS entry kind to its PDF key name. The PdfName cache further down
        /// is built from it, so it must be declared above that cache: static field initializers in
        /// one file run in textual order.
        /// </summary>
        internal static readonly Dictionary<PadesDssEntries, string> DssEntryNamesDictionary = new Dictionary<PadesDssEntries, string>
        {
            [PadesDssEntries.Vri] = TXT("066b1b9be366"),
            [PadesDssEntries.Certs] = TXT("103450b97cfe"),
            [PadesDssEntries.Crls] = TXT("81f20634e501"),
            [PadesDssEntries.Ocsps] = TXT("460549f4246c"),
            [PadesDssEntries.PbadPolicyArtifacts] = TXT("321bba890ace"),
            [PadesDssEntries.PbadLpaArtifacts] = TXT("a981f3241317"),
            [PadesDssEntries.PbadLpaSignatures] = TXT("3d9d6371458f"),
        };
        /// <summary>
        /// Name table for VRI entries. It covers the three standard kinds (Cert, Crl, Ocsp) and the
        /// three custom artifact kinds that AddToDss writes from VriCustomEntries.
        /// </summary>
        internal static readonly Dictionary<PadesVriEntries, string> VriEntryNamesDictionary = new Dictionary<PadesVriEntries, string>
        {
            [PadesVriEntries.Cert] = TXT("9f58c52d7ee4"),
            [PadesVriEntries.Crl] = TXT("8dceb3674e05"),
            [PadesVriEntries.Ocsp] = TXT("a14c0ee13d89"),
            [PadesVriEntries.PbadPolicyArtifact] = TXT("ff036fdec277"),
            [PadesVriEntries.PbadLpaArtifact] = TXT("94e30d1f1c12"),
            [PadesVriEntries.PbadLpaSignature] = TXT("8db26f06ceb7"),
        };
        /// <summary>
        /// PdfName instances are built once here, so GetDssEntryPdfName hands out the same object
        /// on every call instead of creating a name per lookup.
        /// </summary>
        private static Dictionary<PadesDssEntries, PdfName> dssEntryNamesDictionary = DssEntryNamesDictionary.ToDictionary(
            x => x.Key,
            x => new PdfName(x.Value)
        );
        /// <summary>
        /// Same caching as above for VRI names, read by GetVriEntryPdfName.
        /// </summary>
        private static Dictionary<PadesVriEntries, PdfName> vriEntryNamesDictionary = VriEntryNamesDictionary.ToDictionary(
            x => x.Key,
            x => new PdfName(x.Value)
        );
        /// <summary>
        /// Because this is an expression-bodied property, each access decodes the Base64 text again
        /// and returns a new array. EnforceIccProfile uses these bytes as the embedded color
        /// profile content.
        /// </summary>
        private static byte[] iccProfileContent => Convert.FromBase64String(TXT("27b8251737d6829128d67e123fc18b0bc780c082"));

        /// <summary>
        /// The steps must run in this order. Existing artifact hashes are loaded first, the
        /// existing aggregated arrays are detached from the DSS so they can be appended to, each
        /// signature's VRI dictionary is rebuilt, and finally the DSS is written as a new indirect
        /// object referenced from the catalog. Entries whose signature hash key cannot be computed
        /// are skipped without error.
        /// </summary>
        public static void AddToDss(PdfStamper stamper, IEnumerable<DssEntry> entries)
        {
            // Adds the developer extension declared by EsicLevel2 to the writer, so the output's
            // extensions reflect the DSS content written below.
            stamper.Writer.AddDeveloperExtension(Melsano.Pki.Pades.PdfDeveloperExtension.EsicLevel2.ITextSharpExtension);
            // This must run before the aggregated arrays are removed from the DSS in step 2,
            // because it reads the same catalog dictionary. The returned map is shared by every
            // addArtifactToDss call below. An artifact written for one signature is therefore
            // reused by later signatures in the same call.
            Dictionary<string, PdfIndirectReference> existingReferences = loadDssArtifactReferences(stamper.Reader);

            // 1. Obtém o dicionário DSS, caso exista.
            PdfDictionary catalog = stamper.Reader.Catalog;
            // When the file has no DSS, an empty dictionary is used. Either way, the dictionary is
            // added to the body again at the end of the method.
            PdfDictionary dssDictionary = catalog.GetAsDict(ZPdfName.DSS) ?? new PdfDictionary();
            // The catalog gets a new DSS reference at the end of this method, so it is passed with
            // the stamper to MarkUsed before being changed.
            ZExtensions.MarkUsed(stamper, catalog);

            // 2. Obtém as DSS-Entries que já existam e libera-as para novas inclusões.
            Dictionary<PadesDssEntries, ZPdfArray> currentDssAggregatedEntries = new Dictionary<PadesDssEntries, ZPdfArray>();
            // Every enum value gets an array, even kinds absent from the file, so the indexers
            // used later never miss a key. Empty arrays are filtered out before anything is
            // written.
            foreach (PadesDssEntries entry in Enum.GetValues(typeof(PadesDssEntries)))
            {
                // Default used when the DSS has no array under this kind's name.
                currentDssAggregatedEntries[entry] = new ZPdfArray();
                PdfName dssEntryPdfName = GetDssEntryPdfName(entry);
                PdfArray existingAggregatedEntry = dssDictionary.GetAsArray(dssEntryPdfName);
                if (existingAggregatedEntry != null)
                {
                    // The existing array is adopted through ZPdfArray.GetInstance and its key is
                    // removed. The array is put back under the same name at the end, after new
                    // references have been appended to it.
                    currentDssAggregatedEntries[entry] = ZPdfArray.GetInstance(existingAggregatedEntry);
                    dssDictionary.Remove(dssEntryPdfName);
                }
            }

            // 3. Obtém o dicionário VRI, caso exista.
            PdfDictionary vriDictionary = dssDictionary.GetAsDict(ZPdfName.VRI) ?? new PdfDictionary();

            // 4. Certifica-se de que os dicionários recém-criados sejam preenchidos 
            if (!hasKey(dssDictionary, PdfName.TYPE))
            {
                // /Type is only set when missing, so an existing DSS keeps whatever type entry it
                // has.
                dssDictionary.Put(PdfName.TYPE, ZPdfName.DSS);
            }

            // 5. Percorre os artefatos ds cada assinatura.
            foreach (DssEntry entry in entries)
            {
                var currentDssEntry = entry;
                // The key is the uppercase hex SHA-1 of the entry's CMS bytes, or of the field's
                // /Contents when no CMS bytes are given. It is null when the entry has neither,
                // and then nothing is written for this entry.
                PdfName vriKey = getSignatureHashKey(stamper.AcroFields, currentDssEntry);

                // 6. Caso existam validadores para essa assinatura, adiciona-os no DSS.
                if (vriKey != null)
                {
                    if (vriDictionary.Get(vriKey) != null)
                    {
                        // The previous VRI dictionary for this signature is discarded and rebuilt.
                        // Artifacts it referenced are still in existingReferences, so they are
                        // reused rather than written again.
                        vriDictionary.Remove(vriKey);
                    }

                    // Only the three standard kinds are created up front. Custom kinds are written
                    // separately below and hold a single reference instead of an array.
                    Dictionary<PadesVriEntries, PdfArray> vriEntries = new Dictionary<PadesVriEntries, PdfArray>
                    {
                        [PadesVriEntries.Cert] = new PdfArray(),
                        [PadesVriEntries.Crl] = new PdfArray(),
                        [PadesVriEntries.Ocsp] = new PdfArray(),
                    };

                    // The signing certificate is left out by comparing with Equals against
                    // SigningCertificate. Every other validated certificate is written.
                    var certs = currentDssEntry.Vr.GetValidatedCertificates().FindAll(
                        c => !c.Equals(currentDssEntry.SigningCertificate)
                    );
                    List<Crl> crls = currentDssEntry.Vr.GetAllUsedCrls();
                    List<Ocsp> ocsps = currentDssEntry.Vr.GetAllUsedOcsps();

                    // Each signature gets its own VRI dictionary, typed /VRI on the next line and
                    // filled from the arrays populated below.
                    var vriEntryDictionary = new PdfDictionary();
                    vriEntryDictionary.Put(PdfName.TYPE, ZPdfName.VRI);
                    // The cast unwraps the nullable from GetDssAggregatedEntryOf, which returns a
                    // value for Cert, Crl and Ocsp. Each add call appends to both the VRI array
                    // and the matching aggregated DSS array.
                    addCertificatesToDss(stamper, certs, existingReferences, vriEntries[PadesVriEntries.Cert], currentDssAggregatedEntries[(PadesDssEntries)GetDssAggregatedEntryOf(PadesVriEntries.Cert)]);
                    addCrlsToDss(stamper, crls, existingReferences, vriEntries[PadesVriEntries.Crl], currentDssAggregatedEntries[(PadesDssEntries)GetDssAggregatedEntryOf(PadesVriEntries.Crl)]);
                    addOcspsToDss(stamper, ocsps, existingReferences, vriEntries[PadesVriEntries.Ocsp], currentDssAggregatedEntries[(PadesDssEntries)GetDssAggregatedEntryOf(PadesVriEntries.Ocsp)]);
                    // Empty kinds are left out. For example, a signature with two certificates, no
                    // CRL and one OCSP response gets Cert and Ocsp entries but no Crl entry.
                    foreach (KeyValuePair<PadesVriEntries, PdfArray> vriEntry in vriEntries.Where(keyValue => keyValue.Value?.Size > 0))
                    {
                        vriEntryDictionary.Put(GetVriEntryPdfName(vriEntry.Key), vriEntry.Value);
                    }

                    // Adiciona as informações customizadas.
                    // (De momento, são artefatos que podem ser adicionados, em inglês "artifacts", que são compostos de uma chave e conteúdo binário)
                    foreach (var vriCustomEntry in currentDssEntry.VriCustomEntries ?? new List<VriCustomEntry>())
                    {
                        // For a kind with no aggregated entry, a throwaway array receives the new
                        // reference. The stream is still written and referenced from the VRI, but
                        // it is not listed in the DSS.
                        PadesDssEntries? aggregatedEntry = GetDssAggregatedEntryOf(vriCustomEntry.Name);
                        ZPdfArray artifacts = aggregatedEntry.HasValue ? currentDssAggregatedEntries[aggregatedEntry.Value] : new ZPdfArray();
                        PdfArray addedArtifactReferences = new PdfArray();
                        // addContentToDss passes a one-item list, so exactly one reference is
                        // added to addedArtifactReferences, whether it was reused or newly
                        // written.
                        addContentToDss(stamper, vriCustomEntry.Value, existingReferences, addedArtifactReferences, artifacts);
                        // Unlike the standard kinds, the value stored here is that single
                        // reference, not an array. A second custom entry with the same Name
                        // overwrites the first in this VRI dictionary.
                        vriEntryDictionary.Put(GetVriEntryPdfName(vriCustomEntry.Name), addedArtifactReferences[0]);
                    }

                    // Escreve o VRI no PDF
                    vriDictionary.Put(vriKey, stamper.Writer.AddToBody(vriEntryDictionary, false).IndirectReference);
                }
            }

            // Caso tenhamos entradas VRI, adiciona no DSS.
            if (vriDictionary.Size > 0)
            {
                // The VRI container is re-added as a new indirect object and replaces the DSS's
                // previous VRI value. This happens only when it holds at least one signature.
                dssDictionary.Put(ZPdfName.VRI, stamper.Writer.AddToBody(vriDictionary, false).IndirectReference);
            }

            // Caso hajam entradas DSS, adiciona-as.
            foreach (var entry in currentDssAggregatedEntries.Where(x => x.Value?.Size > 0))
            {
                // Aggregated arrays are stored directly inside the DSS dictionary, not as separate
                // indirect objects. Kinds with no references are omitted.
                dssDictionary.Put(GetDssEntryPdfName(entry.Key), entry.Value);
            }

            // 7. Insere o DSS no PDF.
            catalog.Put(ZPdfName.DSS, stamper.Writer.AddToBody(dssDictionary, false).IndirectReference);
        }

        /// <summary>
        /// Certificates and CRLs are stored as their encoded bytes unchanged. OCSP responses, in
        /// contrast, are wrapped by buildOcspResponse before hashing and writing.
        /// </summary>
        private static void addCertificatesToDss(PdfStamper stamper, List<Certificate> certs, Dictionary<string, PdfIndirectReference> existingReferences, PdfArray vriCerts, ZPdfArray dssCerts) => addArtifactToDss(stamper, c => c.EncodedValue, certs, existingReferences, vriCerts, dssCerts);

        /// <summary>
        /// Same path as certificates. The CRL's EncodedValue is both hashed for deduplication and
        /// written as the stream content.
        /// </summary>
        private static void addCrlsToDss(PdfStamper stamper, List<Crl> crls, Dictionary<string, PdfIndirectReference> existingReferences, PdfArray vriCrls, ZPdfArray dssCrls) => addArtifactToDss(stamper, c => c.EncodedValue, crls, existingReferences, vriCrls, dssCrls);

        // Os OCSPs são gravados como "OCSPResponse", construído de forma manual.
        private static void addOcspsToDss(PdfStamper stamper, List<Ocsp> ocsps, Dictionary<string, PdfIndirectReference> existingReferences, PdfArray vriOcsps, ZPdfArray dssOcsps) => addArtifactToDss(stamper, c => buildOcspResponse(c.GetEncodedValue()), ocsps, existingReferences, vriOcsps, dssOcsps);

        // Adiciona algo (data/content) diretamente no DSS.
        // CRLs, OCSP, ou o que for preciso.
        // Bytes customizáveis.
        private static void addContentToDss(PdfStamper stamper, byte[] data, Dictionary<string, PdfIndirectReference> existingReferences, PdfArray vriArtifacts, ZPdfArray dssArtifacts) => addArtifactToDss(stamper, c => c, new List<byte[]> { data }, existingReferences, vriArtifacts, dssArtifacts);

        /// <summary>
        /// Deduplicates by the SHA-256 key of the bytes to be written. For example, when two
        /// signatures use the same CRL, the first call writes one stream and lists it in both the
        /// DSS and the first VRI. The second call finds the key and adds the same reference only to
        /// its own VRI, so the DSS lists that CRL once.
        /// </summary>
        private static void addArtifactToDss<T>(PdfStamper stamper, Func<T, byte[]> getEncodedBytes, List<T> artifacts, Dictionary<string, PdfIndirectReference> existingReferences, PdfArray vriArtifacts, ZPdfArray dssArtifacts)
        {
            // Loop de todos os artefactos que serão inseridos no reposotório DSS (possivelmente, CRLs ou OCSP)
            foreach (var artifact in artifacts)
            {
                // The key is computed from these uncompressed bytes. It matches the keys that
                // fillDssArtifactReferences derives from decoded stream bytes when reading the
                // file.
                var artifactBytes = getEncodedBytes(artifact);
                var artifactKey = createArtifactKey(artifactBytes);
                if (existingReferences.TryGetValue(artifactKey, out PdfIndirectReference reference))
                {
                    // Reutilizamos a referência de artefacto (CRL, OCSP) caso ela já exista.
                    vriArtifacts.Add(reference);
                }
                else
                {
                    // Cria a referência de um Stream que vai conter em seu interior um artefato (CRL, OCSP) comprimido (FlateCompress).
                    var compressedStream = new PdfStream(artifactBytes);
                    // Only the stored stream is Flate-compressed. The key was already taken from
                    // the raw bytes above.
                    compressedStream.FlateCompress();

                    // The false argument asks the writer not to place the object in an object
                    // stream. The returned indirect reference is what both arrays receive.
                    reference = stamper.Writer.AddToBody(compressedStream, false).IndirectReference;

                    // Only newly written references go into the aggregated array. A reused
                    // reference is already present in the file's DSS data.
                    dssArtifacts.Add(reference);
                    vriArtifacts.Add(reference);

                    // Registamos a referência deste artefato para futuras reutilizações.
                    existingReferences.Add(artifactKey, reference);
                }
            }
        }

        // Carrega referências a artefatos CRL, OCSP no DSS.
        private static Dictionary<string, PdfIndirectReference> loadDssArtifactReferences(PdfReader reader)
        {
            // Builds the hash-to-reference map for AddToDss. It reads the aggregated arrays of
            // every DSS kind, then the Cert, Crl and Ocsp arrays of every VRI dictionary. When
            // there is no DSS, the map stays empty.
            Dictionary<string, PdfIndirectReference> artifactReferences = new Dictionary<string, PdfIndirectReference>();
            PdfDictionary dssDictionary = reader.Catalog.GetAsDict(ZPdfName.DSS);
            if (dssDictionary == null) return artifactReferences;

            // Includes the custom kinds, so custom artifacts already listed in aggregated arrays
            // are also reused.
            var aggregatedEntries = Enum.GetValues(typeof(PadesDssEntries)).Cast<PadesDssEntries>().Select(GetDssEntryPdfName);

            fillDssArtifactReferences(artifactReferences, reader, dssDictionary, aggregatedEntries);

            // Carrega os artefatos dentro no VRI, no DSS.
            PdfDictionary vriDictionary = dssDictionary.GetAsDict(ZPdfName.VRI);
            if (vriDictionary == null) return artifactReferences;

            // Only the three standard VRI kinds are scanned, because the custom VRI values are
            // single references rather than arrays.
            var vriEntries = new PadesVriEntries[] { PadesVriEntries.Cert, PadesVriEntries.Crl, PadesVriEntries.Ocsp }.Select(GetVriEntryPdfName);
            foreach (PdfName hash in vriDictionary.Keys)
            {
                // A VRI value that is not a dictionary gives null here and is skipped.
                var vriEntryDictionary = vriDictionary.GetAsDict(hash);
                if (vriEntryDictionary != null)
                {
                    fillDssArtifactReferences(artifactReferences, reader, vriEntryDictionary, vriEntries);
                }
            }

            return artifactReferences;
        }

        /// <summary>
        /// Adds one entry per distinct stream content. A reference already in the map (same object
        /// number and generation) is not read again. When two objects hold identical bytes, the
        /// first one found keeps the key.
        /// </summary>
        private static void fillDssArtifactReferences(Dictionary<string, PdfIndirectReference> referenceDictionary, PdfReader reader, PdfDictionary dictionary, IEnumerable<PdfName> nameEntries)
        {
            if (dictionary == null) return;

            foreach (var nameEntry in nameEntries)
            {
                // GetAsArray gives null for a missing key. The result is checked for null before
                // iterating.
                var artifactReferencesArray = ZPdfArray.GetInstance(dictionary.GetAsArray(nameEntry));
                if (artifactReferencesArray != null)
                {
                    // The foreach casts each array element to PrIndirectReference, so the arrays
                    // are expected to hold indirect references.
                    foreach (PrIndirectReference reference in artifactReferencesArray)
                    {
                        if (reference == null) continue;

                        if (!referenceDictionary.Values.Any(x => x.Generation == reference.Generation && x.Number == reference.Number))
                        {
                            var artifactStream = getStreamByObject(reader, reference);
                            if (artifactStream != null)
                            {
                                // PdfReader.GetStreamBytes returns the decoded bytes. Its hash
                                // therefore equals the hash of the uncompressed bytes that
                                // addArtifactToDss uses for new artifacts.
                                var artifactKey = createArtifactKey(PdfReader.GetStreamBytes(artifactStream));
                                if (!referenceDictionary.ContainsKey(artifactKey))
                                {
                                    referenceDictionary.Add(artifactKey, reference);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Verifica em um PDF, se já existe uma entrada VRI para a assinatura indicada.
        public static bool HasVri(PdfReader reader, string signatureName)
        {
            // Returns true only when this signature's VRI dictionary has a non-empty CRL or OCSP
            // array; certificates alone do not count. A missing DSS, VRI container or signature
            // entry returns false. An error, including an uncomputable hash key, is logged as a
            // warning and also returns false.
            try
            {
                PdfDictionary vriDictionary = reader?.Catalog?.GetAsDict(ZPdfName.DSS)?.GetAsDict(ZPdfName.VRI);
                if (vriDictionary == null) return false;
                // No CMS bytes are passed, so the key comes from the field's /Contents, the same
                // way as for a DssEntry without CmsSignedData.
                PdfName hashKey = getSignatureHashKey(reader.AcroFields, signatureName);
                if (hashKey == null) throw new Exception(TXT("c876098c9658"));
                PdfDictionary vriEntryDictionary = vriDictionary.GetAsDict(hashKey);
                if (vriEntryDictionary == null) return false;
                var crl = vriEntryDictionary.GetAsArray(ZPdfName.CRL);
                var ocsp = vriEntryDictionary.GetAsArray(ZPdfName.OCSP);
                return (crl?.ArrayList?.Count > 0) || (ocsp?.ArrayList?.Count > 0);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, TXT("cc3e973bec3c") + signatureName);
            }
            return false;
        }

        /// <summary>
        /// Throws ArgumentException for any kind that has no name in the dictionary.
        /// </summary>
        public static PdfName GetDssEntryPdfName(PadesDssEntries entry)
        {
            if (dssEntryNamesDictionary.TryGetValue(entry, out PdfName nameEntry))
                return nameEntry;

            throw new ArgumentException(string.Format(TXT("32e6ac94419b"), TXT("b508c2ac22d4"), entry));
        }

        /// <summary>
        /// VRI counterpart of GetDssEntryPdfName, with the same exception behavior for unmapped
        /// kinds.
        /// </summary>
        public static PdfName GetVriEntryPdfName(PadesVriEntries entry)
        {
            if (vriEntryNamesDictionary.TryGetValue(entry, out PdfName nameEntry))
                return nameEntry;

            throw new ArgumentException(string.Format(TXT("32e6ac94419b"), TXT("e8e72e4f1de2"), entry));
        }

        /// <summary>
        /// Pairs each VRI kind with its aggregated DSS kind. Any other value returns null, which
        /// AddToDss treats as having no aggregated array.
        /// </summary>
        public static PadesDssEntries? GetDssAggregatedEntryOf(PadesVriEntries vriEntry)
        {
            switch (vriEntry)
            {
                case PadesVriEntries.Cert:
                    return PadesDssEntries.Certs;
                case PadesVriEntries.Crl:
                    return PadesDssEntries.Crls;
                case PadesVriEntries.Ocsp:
                    return PadesDssEntries.Ocsps;
                case PadesVriEntries.PbadPolicyArtifact:
                    return PadesDssEntries.PbadPolicyArtifacts;
                case PadesVriEntries.PbadLpaArtifact:
                    return PadesDssEntries.PbadLpaArtifacts;
                case PadesVriEntries.PbadLpaSignature:
                    return PadesDssEntries.PbadLpaSignatures;
                default:
                    return null;
            }
        }

        // Verifica em um PDF, se já existe uma determinada entrada VRI para a assinatura indicada.
        public static Dictionary<string, bool> HasVriEntries(PdfReader reader, string signatureName, IEnumerable<string> vriEntries)
        {
            // Every requested name starts as false, so the result has a key for each name even
            // when the DSS is missing or an error is logged. Duplicate names make ToDictionary
            // throw before the try block.
            var hasEntries = vriEntries.ToDictionary(x => x, x => false);
            try
            {
                PdfDictionary vriDictionary = reader?.Catalog?.GetAsDict(ZPdfName.DSS)?.GetAsDict(ZPdfName.VRI);
                if (vriDictionary == null) return hasEntries;
                // A null reader never reaches here, because the null-conditional chain above has
                // already returned.
                PdfName hashKey = getSignatureHashKey(reader.AcroFields, signatureName);
                if (hashKey == null) throw new Exception(TXT("c876098c9658"));
                PdfDictionary vriEntryDictionary = vriDictionary.GetAsDict(hashKey);
                if (vriEntryDictionary == null) return hasEntries;
                foreach (var vriEntry in vriEntries)
                {
                    // The check is done with hasEntryValues, so an entry counts only when its
                    // value is non-empty.
                    hasEntries[vriEntry] = hasEntryValues(vriEntry, vriEntryDictionary);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, TXT("cc3e973bec3c") + signatureName);
            }
            return hasEntries;
        }

        // Verifica em um PDF, se existe um DSS.
        public static bool HasDss(PdfReader reader)
        {
            // A null reader throws inside the try block, is logged as a warning, and yields false.
            try
            {
                return reader.Catalog.GetAsDict(ZPdfName.DSS) != null;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, TXT("3f8b7f6de7ea"));
            }
            return false;
        }

        // Verifica em um PDF, se existem elementos dentro do DSS.
        public static Dictionary<string, bool> HasDssEntries(PdfReader reader, IEnumerable<string> dssEntries)
        {
            // Same pattern as HasVriEntries: every name defaults to false and errors are logged
            // rather than thrown. Here the names are looked up directly in the DSS dictionary.
            var hasEntries = dssEntries.ToDictionary(x => x, x => false);
            try
            {
                PdfDictionary dssDictionary = reader?.Catalog?.GetAsDict(ZPdfName.DSS);
                if (dssDictionary == null) return hasEntries;
                foreach (var dssEntry in dssEntries)
                {
                    hasEntries[dssEntry] = hasEntryValues(dssEntry, dssDictionary);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, TXT("91a35dae0f56"));
            }
            return hasEntries;
        }

        /// <summary>
        /// Indirect values are resolved first. An array counts when it has elements and a
        /// dictionary when it has keys. Any other present value, such as a name, number or stream,
        /// counts as true. For example, a key pointing to an empty array returns false.
        /// </summary>
        private static bool hasEntryValues(string entry, PdfDictionary dictionary)
        {
            // Verifica se o objeto de um determinado campo de um dicionário aponta para um valor válido.
            PdfName entryName = new PdfName(entry);
            var entryObject = dictionary.Get(entryName);
            if (entryObject == null) return false;
            PdfObject value = entryObject.IsIndirect() ? dictionary.GetDirectObject(entryName) : entryObject;
            if (value is PdfArray arr)
            {
                return arr.ArrayList?.Count > 0;
            }
            if (value is PdfDictionary dict)
            {
                return dict.Keys?.Count > 0;
            }
            return true;
        }

        /// <summary>
        /// Decodes every certificate, CRL and OCSP response from the aggregated arrays and all VRI
        /// dictionaries into one store. Without a DSS, the store is returned without these lists
        /// being set.
        /// </summary>
        public static DssStore CreateDssStore(PdfReader reader)
        {
            DssStore dssStore = new DssStore();
            var dssDictionary = reader.Catalog.GetAsDict(ZPdfName.DSS);
            if (dssDictionary == null) return dssStore; // Não existe DSS, portanto não existem validadores.
            dssStore.Certificates = getCertificatesFromDss(dssDictionary, reader);
            dssStore.Crls = getCrlsFromDss(dssDictionary, reader);
            dssStore.Ocsps = getOcspsFromDss(dssDictionary, reader);
            return dssStore;
        }

        /// <summary>
        /// With a null name, everything in the store is returned. Otherwise certificates are taken
        /// regardless of position, while CRLs and OCSPs are kept only when their stream offset lies
        /// within one of the signature's byte-range segments.
        /// </summary>
        public static Dss ExtractDss(DssStore dssStore, PdfReader reader, string signatureName)
        {
            if (signatureName == null)
            {
                return new Dss(
                    dssStore.Certificates.Select(itm => itm.Artifact),
                    dssStore.Crls.Select(itm => itm.Artifact),
                    dssStore.Ocsps.Select(itm => itm.Artifact)
                );
            }

            // Obtém as informações utilizadas como referência para encontrar os objetos
            // dentro do range de bytes da assinatura indicada.
            var byteRange = GetByteRange(reader, signatureName);

            // Carrega todos os certificados e os demais artefatos
            // que estão incluídos no range de bytes da assinatura indicada.
            var certificates = dssStore.Certificates.ConvertAll(itm => itm.Artifact);
            // Example: with segments (0, 1000) and (5000, 2000), CRL streams at offsets 800 and
            // 6000 are kept. A stream at 3000 falls in the gap between segments and one at 8000
            // lies past the end, so both are dropped.
            var crls = dssStore.Crls.Where(itm => IsInsideByteRange(itm.StreamOffset, byteRange)).Select(itm => itm.Artifact);
            var ocsps = dssStore.Ocsps.Where(itm => IsInsideByteRange(itm.StreamOffset, byteRange)).Select(itm => itm.Artifact);

            return new Dss(certificates, crls, ocsps);
        }

        /// <summary>
        /// Throws for a null or empty name and for a field without a signature dictionary. Parsing
        /// problems inside the dictionary overload are logged instead.
        /// </summary>
        public static List<BufferSegment> GetByteRange(PdfReader reader, string signatureName)
        {
            if (string.IsNullOrEmpty(signatureName))
                throw new ArgumentNullException(TXT("a3b3aa37a53f"));

            var signatureDictionary = reader.AcroFields.GetSignatureDictionary(signatureName);
            if (signatureDictionary == null) throw new InvalidOperationException(TXT("d8161f23a074") + signatureName);
            return GetByteRange(signatureDictionary, signatureName);
        }

        /// <summary>
        /// Errors are logged, not thrown, so a missing /ByteRange yields an empty list. An odd
        /// count drops the last number after a warning. Example: [0 100 200 50] gives segments (0,
        /// 100) and (200, 50).
        /// </summary>
        public static List<BufferSegment> GetByteRange(PdfDictionary dictionary, string signatureName = null)
        {
            // Assinaturas no formato PDF possuem uma entrada /ByteRange, que indica o uso de apenas determinadas
            // faixas dos bytes do PDF para cálculo de seu resumo (hash).
            // Esta entrada /ByteRange é um objeto de array que possui a seguinte estrutura:
            // [0] = começo da primeira faixa.
            // [1] = comprimento da primeira faixa.
            // [2] = começo da segunda faixa.
            // [3] = comprimento da segunda faixa.

            var result = new List<BufferSegment>();
            // A /ByteRange value that is not an array makes the cast throw. That exception is
            // caught below, and the list built so far is returned.
            try
            {
                var byteRangeArray = (PdfArray)PdfReader.GetPdfObject(dictionary.Get(PdfName.Byterange));
                if (byteRangeArray == null || byteRangeArray.Size <= 0)
                {
                    throw new InvalidOperationException(TXT("65eefba0e76a") + signatureName);
                }

                int byteRangeSize = byteRangeArray.ArrayList.Count;
                if (byteRangeSize % 2 != 0)
                {
                    Logger.Warning(string.Format(TXT("f5ac747f9edb"), byteRangeArray.ArrayList.Count));
                    byteRangeSize--;
                }
                int i = 0;
                while (i < byteRangeSize)
                {
                    var position = byteRangeArray.GetAsNumber(i++).IntValue;
                    var length = byteRangeArray.GetAsNumber(i++).IntValue;
                    result.Add(new BufferSegment(position, length));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, TXT("9c1c45628ed9") + signatureName);
            }

            return result;
        }

        /// <summary>
        /// Unlike GetByteRange, an odd-length input throws ArgumentException instead of being
        /// truncated. Each pair of numbers becomes one segment of position and length.
        /// </summary>
        public static List<BufferSegment> DecodeByteRange(long[] byteRange)
        {
            // Verifica se o array de entrada está no formato correto, e converte.
            if (byteRange.Length % 2 != 0)
            {
                throw new ArgumentException(TXT("377f7f903170") + string.Join(TXT("662103c73316"), byteRange));
            }

            List<BufferSegment> result = new List<BufferSegment>();
            int i = 0;
            while (i < byteRange.Length)
            {
                int position = (int)byteRange[i++];
                int length = (int)byteRange[i++];
                result.Add(new BufferSegment(position, length));
            }
            return result;
        }

        /// <summary>
        /// Certificate streams are decoded with PKCertificate.Decode. Exceptions are swallowed per
        /// item in decodeArtifacts.
        /// </summary>
        private static List<DssArtifact<PKCertificate>> getCertificatesFromDss(PdfDictionary dssDictionary, PdfReader reader)
        {
            return getArtifactFromDss<PKCertificate>(dssDictionary, reader, PKCertificate.Decode, ZPdfName.CERTS);
        }

        /// <summary>
        /// CRL streams are decoded with Crl.Decode, using the same per-item error handling.
        /// </summary>
        private static List<DssArtifact<Crl>> getCrlsFromDss(PdfDictionary dssDictionary, PdfReader reader)
        {
            return getArtifactFromDss<Crl>(dssDictionary, reader, Crl.Decode, ZPdfName.CRLS);
        }

        /// <summary>
        /// OCSP streams hold the OCSPResponse wrapper written by buildOcspResponse, so unbuildOcsp
        /// unwraps it before decoding.
        /// </summary>
        private static List<DssArtifact<Ocsp>> getOcspsFromDss(PdfDictionary dssDictionary, PdfReader reader)
        {
            return getArtifactFromDss<Ocsp>(dssDictionary, reader, unbuildOcsp, ZPdfName.OCSPS);
        }

        /// <summary>
        /// Reads the aggregated array first, then the same-named array in each VRI dictionary. Both
        /// go into one list, so duplicates are removed across the DSS and all VRIs.
        /// </summary>
        private static List<DssArtifact<T>> getArtifactFromDss<T>(PdfDictionary dssDictionary, PdfReader reader, Func<byte[], T> createFromBytes, PdfName nameEntry)
        {
            List<DssArtifact<T>> artifacts = new List<DssArtifact<T>>();
            var dssEntriesArray = ZPdfArray.GetInstance(dssDictionary.GetAsArray(nameEntry));
            if (dssEntriesArray != null)
            {
                decodeArtifacts(artifacts, reader, createFromBytes, dssEntriesArray);
            }
            var vriDictionary = dssDictionary.GetAsDict(ZPdfName.VRI);
            if (vriDictionary == null) return artifacts;

            foreach (PdfName hash in vriDictionary.Keys)
            {
                var vriEntryDictionary = vriDictionary.GetAsDict(hash);
                if (vriEntryDictionary != null)
                {
                    var vriEntriesArray = ZPdfArray.GetInstance(vriEntryDictionary.GetAsArray(nameEntry));
                    if (vriEntriesArray != null)
                    {
                        decodeArtifacts(artifacts, reader, createFromBytes, vriEntriesArray);
                    }
                }
            }

            return artifacts;
        }

        /// <summary>
        /// Skips references already collected, then skips content whose SHA-256 key is already
        /// present. Each item records its stream offset so ExtractDss can test it against byte
        /// ranges. A failure to read or decode one item skips that item only.
        /// </summary>
        private static void decodeArtifacts<T>(List<DssArtifact<T>> artifacts, PdfReader reader, Func<byte[], T> createFromBytes, ZPdfArray dssEntriesArray)
        {
            if (dssEntriesArray == null) return;
            foreach (PrIndirectReference reference in dssEntriesArray)
            {
                if (reference == null) continue;

                // IsSameReference decides whether this reference was already collected. If so, the
                // stream is not read again.
                if (!artifacts.Any(x => x.IsSameReference(reference)))
                {
                    try
                    {
                        var artifactStream = getStreamByObject(reader, reference);
                        if (artifactStream == null) continue;
                        var encodedData = PdfReader.GetStreamBytes(artifactStream);
                        var artifactKey = createArtifactKey(encodedData);
                        if (artifacts.Any(x => x.Key == artifactKey)) continue;
                        var artifact = createFromBytes(encodedData);
                        artifacts.Add(new DssArtifact<T>
                        {
                            Key = artifactKey,
                            Artifact = artifact,
                            Length = encodedData.Length,
                            StreamOffset = artifactStream.Offset,
                            ReferenceGeneration = reference.Generation,
                            ReferenceNumber = reference.Number,
                        });
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Hex encoding of the SHA-256 digest of the bytes. Both the write path and the read path
        /// use it as the dictionary key, so equal bytes always give equal keys.
        /// </summary>
        private static string createArtifactKey(byte[] encodedValue) => PkiUtil.EncodeToHexString(DigestAlgorithm.SHA256.ComputeHash(encodedValue), string.Empty, false);

        /// <summary>
        /// Both bounds are exclusive. For a segment (0, 1000), offset 0 and offset 1000 are
        /// outside, while 1 and 999 are inside.
        /// </summary>
        public static bool IsInsideByteRange(long offset, List<BufferSegment> byteRange)
        {
            return byteRange.Any(bufferSegment => bufferSegment.Offset < offset && offset < (bufferSegment.Offset + bufferSegment.Count));
        }

        /// <summary>
        /// Produces a text dump of one revision: a header with xref size and start offset, then
        /// each element's origin, object number, generation, offset and value, then the trailer.
        /// The occurrence counts start from XReferences and drop by one per printed element. If
        /// object 5 appears three times, the first two prints show 2 and then 1 remaining, and the
        /// last shows none. An element number absent from XReferences makes the indexer throw.
        /// </summary>
        public static string DumpPdfObjects(PdfReaderRevision revision)
        {
            using (StringWriter str = new StringWriter { NewLine = TXT("e8a758165c1e") })
            {
                str.WriteLine(string.Format(TXT("17657a45a36e"), revision.XrefSize));
                str.WriteLine(string.Format(TXT("0adb5014a6f4"), revision.StartOffset));
                str.WriteLine();
                str.WriteLine(TXT("cd17170b3385"));
                var occurrences = new Dictionary<int, int>();
                revision.XReferences.ToList().ForEach(x => occurrences[x.Key] = x.Value.Count);
                foreach (var element in revision.RevisionElements)
                {
                    var originType = element.IsFromStream ? TXT("3eccde00c651") : TXT("9e2d42ccd1b3");
                    str.WriteLine(string.Format(TXT("26cf9fa34806"), originType, element.Number, element.Generation));
                    str.WriteLine(string.Format(TXT("b25f288aabf2"), element.Offset));
                    occurrences[element.Number]--;
                    if (occurrences[element.Number] > 0)
                    {
                        str.WriteLine(string.Format(TXT("06926356cd21"), occurrences[element.Number]));
                    }
                    else
                    {
                        str.WriteLine();
                    }
                    str.WriteLine();
                    writePdfValue(str, element.PdfObject);
                    str.WriteLine();
                    str.WriteLine();
                    str.WriteLine(TXT("cd17170b3385"));
                }
                str.WriteLine(TXT("fdf2ea8c101e"));
                writePdfValue(str, revision.Trailer);
                return str.ToString();
            }
        }

        /// <summary>
        /// Recursive printer. Dictionaries list Type and Subtype first and then the other keys,
        /// each nested one indent deeper. Arrays of simple values print on one line, while arrays
        /// containing dictionaries or references print one element per line. postAppend is written
        /// after each value.
        /// </summary>
        private static void writePdfValue(StringWriter strWriter, PdfObject value, string indent = "", string postAppend = "")
        {
            if (value is PdfDictionary dictionary)
            {
                var typeKeys = new PdfName[] { PdfName.TYPE, PdfName.Subtype };
                strWriter.WriteLine(string.Format(TXT("bcdb8a5e399b"), dictionary));
                foreach (PdfName key in typeKeys)
                {
                    if (dictionary.Contains(key))
                    {
                        strWriter.Write(string.Format(TXT("6e5fc2a12da5"), indent, key));
                        writePdfValue(strWriter, dictionary.Get(key), indent + TXT("34d9b1d45466"), TXT("3f9b044c9fb8"));
                        strWriter.WriteLine();
                    }
                }
                foreach (PdfName key in dictionary.Keys)
                {
                    if (!typeKeys.Any(x => x.Equals(key)))
                    {
                        strWriter.Write(string.Format(TXT("6e5fc2a12da5"), indent, key));
                        writePdfValue(strWriter, dictionary.Get(key), indent + TXT("34d9b1d45466"), TXT("3f9b044c9fb8"));
                        strWriter.WriteLine();
                    }
                }
                strWriter.Write(indent + TXT("e8506157ae7d") + postAppend);
                return;
            }
            if (value is PdfArray array)
            {
                var lst = array.ArrayList.ToArray();
                // The one-line form is chosen only when no element is a dictionary, indirect
                // reference or indirect object.
                if (!lst.Any(x => x is PdfDictionary || x is PdfIndirectReference || x is PdfIndirectObject))
                {
                    strWriter.Write(TXT("17db4423e149"));
                    foreach (PdfObject o in array.ArrayList)
                    {
                        strWriter.Write(TXT("7b7da1b513b1"));
                        writePdfValue(strWriter, o, indent, TXT("3f9b044c9fb8"));
                    }
                    strWriter.Write(TXT("16afa7d10489") + postAppend);
                    return;
                }
                strWriter.WriteLine(TXT("17db4423e149"));
                foreach (PdfObject o in lst)
                {
                    strWriter.Write(indent + TXT("34d9b1d45466"));
                    writePdfValue(strWriter, o, indent + TXT("34d9b1d45466"), TXT("3f9b044c9fb8"));
                    strWriter.WriteLine();
                }
                strWriter.Write(indent + TXT("5492be8c72ae") + postAppend);
                return;
            }
            if (value is PdfString str && str.IsHexWriting())
            {
                // Hex strings print their original bytes as lowercase hex, cut to 100 characters
                // with a marker appended, so large binary contents stay readable.
                var hex = BitConverter.ToString(str.GetOriginalBytes()).Replace(TXT("b27d51ae55c2"), string.Empty).ToLower();
                if (hex.Length > 100) hex = hex.Substring(0, 100) + TXT("3b28b67e8d82");
                strWriter.Write(hex);
                strWriter.Write(postAppend);
                return;
            }
            // A null value prints a fixed placeholder instead of throwing.
            strWriter.Write(value?.ToString() ?? TXT("9809ea59793e"));
            strWriter.Write(postAppend);
        }

        /// <summary>
        /// Records the first widget with a /Rect for each signature field whose position passes
        /// isVisibleRectangle. The rectangle comes from the first position values returned by
        /// GetFieldPositions. currentIdx advances for skipped invisible fields and for each
        /// recorded item, but not when a field throws or has no widget with a /Rect.
        /// </summary>
        public static List<VisualRepresentationItem> GetVisualRepresentations(PdfReader reader)
        {
            var result = new List<VisualRepresentationItem>();

            var signatureNames = GetSignatureFieldNames(reader);
            int currentIdx = 0;
            foreach (var signatureName in signatureNames)
            {
                try
                {
                    var pos = reader.AcroFields.GetFieldPositions(signatureName);
                    // Invisible fields still consume an index, so later items keep their place
                    // among the signatures.
                    if (!isVisibleRectangle(pos))
                    {
                        currentIdx++;
                        continue;
                    }
                    var item = reader.AcroFields.GetFieldItem(signatureName);
                    for (int j = 0; j < item.Size; j++)
                    {
                        var rectangle = item.GetWidget(j).GetAsArray(PdfName.Rect);
                        if (rectangle == null) continue;
                        result.Add(new VisualRepresentationItem
                        {
                            SignatureIndex = currentIdx++,
                            PageNumber = item.GetPage(j),
                            Rectangle = new Rectangle(pos[1], pos[2], pos[3], pos[4]),
                            SignatureFieldName = signatureName,
                        });
                        // Only one item is recorded per field, even when the field has several
                        // widgets.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, TXT("0bf5bcc8c30c") + signatureName + TXT("3f87034f0da3"));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns page and signature rectangles for the first widget with a /Rect. The page
        /// rectangle comes from GetPageSize, so page rotation and the crop box are applied. Returns
        /// null for invisible fields, for fields without such a widget, and on any logged error.
        /// </summary>
        public static PadesVisualRepresentationInfo GetVisualRepresentationInfo(PdfReader reader, string signatureName)
        {
            try
            {
                var pos = reader.AcroFields.GetFieldPositions(signatureName);
                if (!isVisibleRectangle(pos))
                    return null;
                var item = reader.AcroFields.GetFieldItem(signatureName);
                for (int i = 0; i < item.Size; i++)
                {
                    var rectangle = item.GetWidget(i).GetAsArray(PdfName.Rect);
                    if (rectangle == null) continue;
                    var pageNumber = item.GetPage(i);

                    var pageRectangle = GetPageSize(reader, pageNumber);
                    var signatureRectangle = new Rectangle(pos[1], pos[2], pos[3], pos[4]);

                    return new PadesVisualRepresentationInfo(pageRectangle, signatureRectangle)
                    {
                        PageNumber = pageNumber,
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, TXT("0bf5bcc8c30c") + signatureName + TXT("3f87034f0da3"));
            }

            return null;
        }

        /// <summary>
        /// Follows /DR /XObject /FRM, then that form's /XObject /n2, then n2's /XObject resources,
        /// and returns the first XObject whose Subtype is Image. A missing link turns into
        /// GetPdfObject(-1) and ends in null. Any exception also returns null.
        /// </summary>
        private static PrStream getVisualRepresentationImageReference(PdfReader reader, PdfDictionary dict)
        {
            // Retorna a referência da imagem (bitmap ou WMF) que compõe a representação visual da assinatura (aspecto N).
            try
            {
                var objNFrmN2 = dict.GetAsDict(PdfName.Dr)?.GetAsDict(PdfName.Xobject)?.GetAsIndirectObject(PdfName.Frm);
                var objN2 = (reader.GetPdfObject(objNFrmN2?.Number ?? -1) as PdfDictionary)?.GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject)?.GetAsIndirectObject(PdfName.N2);
                var objN1 = (reader.GetPdfObject(objN2?.Number ?? -1) as PdfDictionary)?.GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
                if (objN1 != null && objN1.Keys.Count > 0)
                {
                    foreach (var objPair in objN1)
                    {
                        var keyName = objPair.Key as PdfName;
                        var value = objN1.GetAsIndirectObject(keyName);
                        var stream = reader.GetPdfObject(value?.Number ?? -1) as PdfDictionary;
                        var subtype = stream?.Get(PdfName.Subtype);
                        if (subtype == PdfName.Image)
                        {
                            return objN1.GetAsStream(keyName) as PrStream;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when there are no signature names or when reading
        /// them fails.
        /// </summary>
        public static List<string> GetSignatureFieldNames(PdfReader reader)
        {
            try
            {
                return reader.AcroFields.GetSignatureNames()?.Cast<string>()?.ToList() ?? new List<string>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, TXT("8018c47b2a1c"));
            }

            return new List<string>();
        }

        /// <summary>
        /// Signature fields are excluded. A field that fails to read is logged and skipped, but if
        /// the field enumeration itself fails, the method returns null rather than an empty list.
        /// </summary>
        public static List<Melsano.Pki.Pdf.PdfFormField> GetFormFields(PdfReader reader)
        {
            var result = new List<Melsano.Pki.Pdf.PdfFormField>();
            try
            {
                foreach (PrAcroForm.FieldInformation p in reader.AcroForm.Fields)
                {
                    try
                    {
                        if (PdfName.Sig.Equals(p.Info.GetAsName(PdfName.Ft)))
                            continue;

                        result.Add(new Melsano.Pki.Pdf.PdfFormField
                        {
                            Name = p.Name,
                            Value = getItemValue(p),
                            Type = getItemType(p),
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Info(ex, TXT("42228d3371da"));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, TXT("6a7e4dbeabb8"));
            }
            return null;
        }

        /// <summary>
        /// /FT Tx maps to Text, Ch to Choice and Btn to Button. Any other type, a missing /FT or an
        /// error gives Unknown.
        /// </summary>
        private static PdfFormFieldTypes getItemType(PrAcroForm.FieldInformation item)
        {
            try
            {
                var type = item.Info.GetAsName(PdfName.Ft);
                if (PdfName.Tx.Equals(type))
                {
                    return PdfFormFieldTypes.Text;
                }
                if (PdfName.Ch.Equals(type))
                {
                    return PdfFormFieldTypes.Choice;
                }
                if (PdfName.Btn.Equals(type))
                {
                    return PdfFormFieldTypes.Button;
                }

            }
            catch
            {
                //ignored
            }

            return PdfFormFieldTypes.Unknown;
        }

        /// <summary>
        /// A string /V is decoded as Unicode text. A name /V has its #xx escapes decoded by
        /// PdfName.DecodeName. Other values use ToString, and a missing /V gives null.
        /// </summary>
        private static string getItemValue(PrAcroForm.FieldInformation item)
        {
            try
            {
                PdfObject value = item.Info.Get(PdfName.V);
                if (value is PdfString str)
                {
                    return str.ToUnicodeString();
                }
                if (value is PdfName name)
                {
                    return PdfName.DecodeName(name.ToString());
                }

                return value?.ToString();
            }
            catch
            {
                //ignored
            }

            return null;
        }

        /// <summary>
        /// The effective rectangle is the CropBox when present, otherwise the MediaBox, rotated
        /// once per 90 degrees of page rotation. For example, a rotation of 270 runs the loop three
        /// times.
        /// </summary>
        public static Rectangle GetPageSize(PdfReader reader, int pageNumber)
        {
            // Esta rotina reproduz a lógica do método GetPageSizeRotated() aplicável aos forks do iTextSharp.
            // Referências:
            // 1) Transformação que ocorre no campo MEDIABOX: https://github.com/itext/itextsharp/blob/7.0.0/src/core/iTextSharp/text/pdf/PdfReader.cs#L219
            // 2) Método GetPageSizeRotated:
            //    - a) Obtendo o MEDIABOX https://github.com/itext/itextsharp/blob/7.0.0/src/core/iTextSharp/text/pdf/PdfReader.cs#L557
            //    - b) Aplicando rotação https://github.com/itext/itextsharp/blob/7.0.0/src/core/iTextSharp/text/pdf/PdfReader.cs#L560.

            var page = reader.GetPageNRelease(pageNumber);
            // The MediaBox is normalized, so its lower-left corner is the smaller coordinate pair.
            var mediaBox = PdfReader.GetNormalizedRectangle(page.GetAsArray(PdfName.Mediabox));
            var rect = mediaBox;

            var cropBox = PdfReader.GetPdfObjectRelease(page.Get(PdfName.Cropbox)) as PdfArray;
            Rectangle cropRect = null;
            if (cropBox != null)
            {
                cropRect = PdfReader.GetNormalizedRectangle(cropBox);
                rect = cropRect;
            }
            var rotation = reader.GetPageRotation(pageNumber);
            // Computed once before the loop. When the crop box differs in size from the media box,
            // each step rotates both boxes together, so the crop keeps its position relative to
            // the rotated page.
            var needsTransform = (rotation > 0 && cropRect != null && !cropRect.HasSameSize(mediaBox));
            while (rotation > 0)
            {
                if (needsTransform)
                {
                    PdfRectangleUtil.RotateRelativeRectangle(rect, mediaBox, out rect, out mediaBox);
                }
                else
                {
                    rect = rect.Rotate();
                }
                rotation -= 90;
            }

            return rect;
        }

        /// <summary>
        /// Verifica se o PDF possui as definições de perfis de cor exigidas pelo PDF/A.
        /// </summary>
        /// <param name="reader">Referência do leitor de PDF.</param>
        /// <returns>Retorna se possui o perfil definido.</returns>
        public static bool GetHasIccProfile(PdfReader reader)
        {
            // O campo Catalog representa a raiz do arquivo PDF.
            var pdfOutputIntents = reader.Catalog.GetAsArray(PdfName.Outputintents);
            // A missing or empty /OutputIntents array means no profile.
            if (!(pdfOutputIntents?.Size > 0)) return false;

            foreach (PdfObject outputIntentObject in pdfOutputIntents.ArrayList)
            {
                if (!(PdfReader.GetPdfObject(outputIntentObject) is PdfDictionary dictionary)) continue;
                // Only the first output intent whose /S name starts with the given prefix
                // (case-insensitive) is checked. The result depends solely on whether its
                // /DestOutputProfile is a stream.
                if (dictionary.GetAsName(PdfName.S)?.ToString()?.StartsWith(TXT("6884078bf772"), StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    return dictionary.GetAsStream(PdfName.Destoutputprofile) != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Verifica se existe alguma página cuja definição de cor (Resources) é do tipo ICCBased.
        /// </summary>
        public static bool GetHasIccBasedPerPage(PdfReader reader)
        {
            try
            {
                // Page numbers are 1-based, covering 1 through NumberOfPages.
                foreach (var pageIndex in Enumerable.Range(1, reader.NumberOfPages))
                {
                    var pageResources = reader.GetPageNRelease(pageIndex)?.GetAsDict(PdfName.Resources);
                    if (pageResources == null) continue;

                    var colorSpaceResources = pageResources.GetAsDict(PdfName.Colorspace);
                    if (colorSpaceResources == null) continue;

                    foreach (PdfName colorSpaceResourceName in colorSpaceResources.Keys)
                    {
                        var colorSpaceObject = colorSpaceResources.Get(colorSpaceResourceName);
                        // Color space entries can be indirect and are resolved before the array
                        // check.
                        if (colorSpaceObject.IsIndirect())
                        {
                            colorSpaceObject = PdfReader.GetPdfObject(colorSpaceObject);
                        }
                        // An ICC-based color space is an array whose first element names its
                        // family. Non-array entries, such as device color space names, are
                        // skipped.
                        if (!(colorSpaceObject is PdfArray array && array.Size > 0)) continue;
                        var array0Name = array[0] as PdfName;
                        if (array0Name != null && array0Name.Equals(PdfName.Iccbased))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(TXT("2d20b960ad30"), ex);
            }

            return false;
        }

        /// <summary>
        /// Insere um ICC Profile caso não esteja definido.
        /// </summary>
        /// <param name="stamper">Referência do stamper utilizado na escrita de PDF.</param>
        /// <param name="isPdfA3">Identificador se deve ser no PDF/A 3.</param>
        public static void EnforceIccProfile(PdfStamper stamper, bool isPdfA3 = false)
        {
            // Does nothing when GetHasIccProfile already finds a profile, so repeated calls add at
            // most one output intent.
            if (GetHasIccProfile(stamper.Reader)) return;

            var catalogDictionary = stamper.Reader.Catalog;

            var iccProfileStream = new PdfStream(iccProfileContent);
            iccProfileStream.FlateCompress();
            // /N 3 declares three color components for the embedded profile.
            iccProfileStream.Put(PdfName.N, new PdfNumber(3));
            // The stream is added as its own object so the output intent below can point to it by
            // reference.
            var iccProfileIndirectObject = stamper.Writer.AddToBody(iccProfileStream);

            string outputCondition = TXT("47c4a082fbda");
            var outputIntents = new PdfDictionary(PdfName.Outputintent);
            outputIntents.Put(PdfName.S, PdfName.GtsPdfa1);
            outputIntents.Put(PdfName.Outputconditionidentifier, new PdfString(outputCondition));
            outputIntents.Put(PdfName.Info, new PdfString(outputCondition));
            outputIntents.Put(PdfName.Destoutputprofile, iccProfileIndirectObject.IndirectReference);

            var pdfOutputIntents = catalogDictionary.GetAsArray(PdfName.Outputintents) ?? new PdfArray();
            // AddFirst places the new intent ahead of any existing ones. GetHasIccProfile scans in
            // order and returns at the first matching entry.
            pdfOutputIntents.AddFirst(outputIntents);

            catalogDictionary.Put(PdfName.Outputintents, pdfOutputIntents);
            // The catalog was changed by the Put above, so it is passed to MarkUsed with the
            // stamper.
            ZExtensions.MarkUsed(stamper, catalogDictionary);
        }

        /// <summary>
        /// Nested dictionaries are copied recursively. Arrays get a new array holding the same
        /// element objects, and other values are shared, not copied. A null input gives an empty
        /// dictionary.
        /// </summary>
        private static PdfDictionary clonePdfDictionary(PdfDictionary dictionary)
        {
            var result = new PdfDictionary();
            if (dictionary == null) return result;

            foreach (PdfName key in dictionary.Keys)
            {
                var value = dictionary.Get(key);
                if (value.IsDictionary())
                {
                    result.Put(key, clonePdfDictionary((PdfDictionary)value));
                    continue;
                }
                if (value.IsArray())
                {
                    var newArray = new PdfArray();
                    foreach (PdfObject e in ((PdfArray)value).ArrayList) newArray.Add(e);
                    result.Put(key, newArray);
                    continue;
                }
                result.Put(key, value);
            }

            return result;
        }

        /// <summary>
        /// Obtém as coordenadas da caixa de uma página do PDF, retorno x0, y0, x1, y1, rotação da página original.
        /// </summary>
        /// <param name="reader">Referência do leitor de PDF.</param>
        /// <param name="pageNumber">Identificador da página.</param>
        /// <param name="boxType">Tipo de caixa (MEDIABOX ou CROPBOX).</param>
        /// <returns>Retorna um vetor com as coordenadas ou null, caso o tipo não esteja definido no PDF.</returns>
        internal static double[] GetPageBox(PdfReader reader, int pageNumber, string boxType)
        {
            // Returns x0, y0, x1, y1, then 1 or 0 for whether x0 is at most x1 and y0 at most y1.
            // The MediaBox variant also appends the raw /Rotate value. Example: MediaBox [0 0 595
            // 842] with /Rotate 90 gives {0, 0, 595, 842, 1, 90}. A missing box gives null, and an
            // unknown box type throws.
            List<double> pointList;
            PdfArray box;
            var page = reader.GetPageNRelease(pageNumber);
            // The type is lowercased so the comparison below ignores case. A null type falls
            // through to the exception.
            boxType = boxType?.ToLower();
            double? rotate = null;

            if (boxType == TXT("6884078bf772"))
            {
                // The raw array is read here, not a normalized rectangle, so reversed corners
                // appear as they are and the validity flag marks them with 0.
                box = PdfReader.GetPdfObjectRelease(page.Get(PdfName.Mediabox)) as PdfArray;

                // Captura a rotação da página. Esse valor não é obtido através da propriedade GetPageRotation.
                // Esse método aplica a rotação no MEDIABOX da página, e a entrada desse método está relacionada
                // a rotação original da página.
                rotate = page.GetAsNumber(PdfName.Rotate)?.IntValue ?? 0;
            }
            else if (boxType == TXT("32648abff2ac"))
            {
                box = PdfReader.GetPdfObjectRelease(page.Get(PdfName.Cropbox)) as PdfArray;
            }
            else
            {
                throw new Exception(TXT("bd730f6448c3") + boxType);
            }

            // A CropBox is optional per page, so null here is an expected result, not an error.
            if (box == null)
            {
                return null;
            }

            pointList = new List<double>
            {
                ((PdfNumber)PdfReader.GetPdfObjectRelease(box[0])).FloatValue,
                ((PdfNumber)PdfReader.GetPdfObjectRelease(box[1])).FloatValue,
                ((PdfNumber)PdfReader.GetPdfObjectRelease(box[2])).FloatValue,
                ((PdfNumber)PdfReader.GetPdfObjectRelease(box[3])).FloatValue
            };

            // Computed from the raw values. For example, [595 0 0 842] gives 0.
            var valid = pointList[0] <= pointList[2] && pointList[1] <= pointList[3];
            pointList.Add(valid ? 1 : 0);

            // Adiciona a rotação nas estruturas de dados.
            if (rotate != null)
            {
                pointList.Add((double)rotate);
            }
            return pointList.ToArray();
        }

        /// <summary>
        /// Needs at least the page entry and two coordinates. For a field at [1, 10, 10, 10, 50],
        /// pos[3] - pos[1] is 0, so the field counts as not visible.
        /// </summary>
        private static bool isVisibleRectangle(float[] pos)
        {
            return pos != null && pos.Length >= 4 && pos[3] - pos[1] > 0;
        }

        /// <summary>
        /// Obtém o perfil PDF/A do PDF indicado.
        /// </summary>
        /// <param name="reader">Referência do leitor de PDF.</param>
        /// <returns>Retorna o perfil PDF/A ou null caso não possua informações sobre o assunto nos metadados.</returns>
        public static PdfAStandards? GetPdfAStandard(PdfReader reader)
        {
            // Reads the XMP packet and takes the part and conformance values from child elements.
            // When those are missing, it falls back to attributes on a description element.
            // Returns null when there is no metadata, no values, or a part that is not an integer.
            // Recognized combinations map to a standard, and any other combination returns
            // Unknown.
            var rawMetadata = getMetadataRaw(reader);
            if (rawMetadata == null || rawMetadata.Length == 0) return null;

            var metadata = XmlUtil.LoadXml(rawMetadata);
            var namespaceManager = new XmlNamespaceManager(metadata.NameTable);
            string nsPdfAId = TXT("eddc51580b63");
            // The two prefixes registered here are the ones the XPath queries below use.
            namespaceManager.AddNamespace(TXT("fc7349329f56"), nsPdfAId);
            namespaceManager.AddNamespace(TXT("7d24e5ee7346"), TXT("4159b90acfc3"));

            string part = null;
            string conformance = null;
            int partId = -1;

            var partEl = metadata.SelectSingleNode(TXT("686607eec2df"), namespaceManager);
            var conformanceEl = metadata.SelectSingleNode(TXT("254e454b7489"), namespaceManager);

            if (conformanceEl != null && partEl != null)
            {
                part = partEl.InnerText;
                conformance = conformanceEl.InnerText;
            }
            else
            {
                var legacyDescriptionEl = metadata.SelectSingleNode(TXT("571ab5309c55"), namespaceManager);
                if (legacyDescriptionEl == null) return null;

                // The fallback reads the values as attributes in the same namespace as the element
                // form.
                var legacyPart = legacyDescriptionEl.Attributes[TXT("861819565466"), nsPdfAId];
                var legacyConformance = legacyDescriptionEl.Attributes[TXT("7c2504631131"), nsPdfAId];
                if (legacyPart == null || legacyConformance == null) return null;

                part = legacyPart.Value;
                conformance = legacyConformance.Value;
            }

            if (!int.TryParse(part, out partId) || string.IsNullOrEmpty(conformance))
            {
                return null;
            }

            // Lowercased and trimmed, so variations in case and surrounding whitespace still
            // match.
            conformance = conformance.ToLower().Trim();

            // Part 1 accepts two conformance levels, while parts 2 and 3 accept three. For
            // example, part 1 with the third value returns Unknown, while part 2 with it returns
            // PdfA_2U. Any other part number also returns Unknown.
            if (partId == 1)
            {
                if (conformance == TXT("0cdf48d5972b")) return PdfAStandards.PdfA_1A;
                if (conformance == TXT("ed8469b4fe4f")) return PdfAStandards.PdfA_1B;
            }
            else if (partId == 2)
            {
                if (conformance == TXT("0cdf48d5972b")) return PdfAStandards.PdfA_2A;
                if (conformance == TXT("ed8469b4fe4f")) return PdfAStandards.PdfA_2B;
                if (conformance == TXT("2b04c579e6ba")) return PdfAStandards.PdfA_2U;
            }
            else if (partId == 3)
            {
                if (conformance == TXT("0cdf48d5972b")) return PdfAStandards.PdfA_3A;
                if (conformance == TXT("ed8469b4fe4f")) return PdfAStandards.PdfA_3B;
                if (conformance == TXT("2b04c579e6ba")) return PdfAStandards.PdfA_3U;
            }

            return PdfAStandards.Unknown;
        }

        /// <summary>
        /// Obter informação, caso as coordenadas da página estejam vinculadas com o dicionário de páginas.
        /// Ao habilitar essa opção, é necessário atualizar o dicionário de páginas.
        /// Código baseado em:
        /// https://sourceforge.net/p/itext/bugs/1329
        /// </summary>
        /// <param name="reader">Referência do leitor de PDF.</param>
        /// <returns>Retorna o indicador de utilização das coordenadas do dicionário de páginas nas páginas ativas.</returns>
        public static bool HasPagesParentCropbox(PdfReader reader)
        {
            // Looks only at the first page's /Parent pages node and reports whether it carries a
            // /CropBox. A parent that is not an indirect reference, a missing dictionary, or an
            // exception all return false.
            try
            {
                var parentReference = reader.GetPageNRelease(1).Get(PdfName.Parent) as PrIndirectReference;
                if (parentReference == null) return false;

                var parentDictionary = reader.GetPdfObject(parentReference.Number) as PdfDictionary;
                if (parentDictionary == null) return false;
                return PdfReader.GetPdfObject(parentDictionary.Get(PdfName.Cropbox), parentDictionary) != null;
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Obtém o arquivo que contém os metadados no formato XMP.
        /// </summary>
        /// <param name="reader">Referência do leitor de PDF.</param>
        /// <returns>Retorna os metadados ou null, caso não possua.</returns>
        private static byte[] getMetadataRaw(PdfReader reader)
        {
            // Returns the decoded bytes of the catalog's /Metadata stream. The reader's Metadata
            // property is used only when that lookup throws. A missing or non-stream /Metadata
            // returns null without the fallback.
            try
            {
                var metadata = reader.Catalog.Get(PdfName.Metadata);
                return getContentByObject(reader, metadata);
            }
            catch
            {
                //ignored
            }
            return reader.Metadata;
        }

        #region Utilitários

        /// <summary>
        /// Resolves indirect references first and returns the result only when it is a stream read
        /// from the file.
        /// </summary>
        private static PrStream getStreamByObject(PdfReader reader, PdfObject obj)
        {
            if (PdfReader.GetPdfObject(obj) is PrStream prStream)
            {
                return prStream;
            }

            return null;
        }

        /// <summary>
        /// Decoded stream content, or null when the object is not a stream.
        /// </summary>
        private static byte[] getContentByObject(PdfReader reader, PdfObject obj)
        {
            var prStream = getStreamByObject(reader, obj);
            if (prStream != null)
            {
                return PdfReader.GetStreamBytes(prStream);
            }
            return null;
        }

        /// <summary>
        /// Wraps a basic OCSP response in the OCSPResponse structure: a SEQUENCE of responseStatus
        /// ENUMERATED 0 (successful) and an explicit [0] SEQUENCE holding the id-pkix-ocsp-basic
        /// identifier and the basic response as an OCTET STRING. The hash used for deduplication is
        /// taken from this wrapped form.
        /// </summary>
        private static byte[] buildOcspResponse(byte[] ocspValue)
        {
            var ocspContents = new DerOctetString(ocspValue);

            var oidAndValue = new Asn1EncodableVector();
            oidAndValue.Add(OcspObjectIdentifiers.PkixOcspBasic);
            oidAndValue.Add(ocspContents);

            var resultEncoded = new Asn1EncodableVector();
            var statusEncoded = new DerEnumerated(0);
            resultEncoded.Add(statusEncoded);
            resultEncoded.Add(new DerTaggedObject(true, 0, new DerSequence(oidAndValue)));

            return new DerSequence(resultEncoded).GetEncoded();
        }

        /// <summary>
        /// Reverses buildOcspResponse. On failure it logs a warning and returns null instead of
        /// throwing.
        /// </summary>
        private static Ocsp unbuildOcsp(byte[] encodedValue)
        {
            try
            {
                return Melsano.Pki.OcspResponse.GetInstance(encodedValue).GetOcsp();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, TXT("f16e8816d2a3"));
            }
            return null;
        }

        /// <summary>
        /// Uses the entry's CMS bytes when present, otherwise the bytes found through its field
        /// name.
        /// </summary>
        private static PdfName getSignatureHashKey(AcroFields acroFields, DssEntry dssEntry)
        {
            return getSignatureHashKey(acroFields, dssEntry.SignatureFieldName, dssEntry.CmsSignedData);
        }

        /// <summary>
        /// When CMS bytes are given, they are hashed directly and the field name is ignored.
        /// Otherwise the key hashes the field's /Contents. Either way, the result is a name of 40
        /// uppercase hex digits from the 20-byte SHA-1 digest.
        /// </summary>
        private static PdfName getSignatureHashKey(AcroFields acroFields, string signatureFieldName, byte[] cmsSignedData = null)
        {
            if (cmsSignedData != null)
            {
                return new PdfName(convertToHex(DigestAlgorithm.SHA1.ComputeHash(cmsSignedData)));
            }

            if (string.IsNullOrEmpty(signatureFieldName)) return null;

            var signatureDictionary = acroFields.GetSignatureDictionary(signatureFieldName);
            if (signatureDictionary == null) return null;

            // GetOriginalBytes returns the bytes as stored in the file, so any bytes after the
            // ASN.1 object inside /Contents are included in the hash.
            var contents = signatureDictionary.GetAsString(PdfName.Contents).GetOriginalBytes();

            // Para carimbos do tempo (ETSI.RFC3161), o conteúdo é lido como objeto ASN.1 e codificado novamente.
            if (ZPdfName.ETSI_RFC3161.Equals(signatureDictionary.GetAsName(PdfName.Subfilter)))
            {
                // Re-encoding keeps only the single ASN.1 object read from the start of /Contents,
                // so bytes following it are not hashed for timestamp fields.
                contents = new Asn1InputStream(new MemoryStream(contents)).ReadObject().GetEncoded();
            }

            return new PdfName(convertToHex(DigestAlgorithm.SHA1.ComputeHash(contents)));
        }

        /// <summary>
        /// Appends two hex digits per byte and upper-cases the result. For example, bytes 0x0A 0xFF
        /// become "0AFF".
        /// </summary>
        private static string convertToHex(byte[] bytes)
        {
            ByteBuffer bout = new ByteBuffer();
            foreach (var element in bytes)
            {
                bout.AppendHex(element);
            }
            return PdfEncodings.ConvertToString(bout.ToByteArray(), null).ToUpper();
        }

        /// <summary>
        /// Compares each key with Equals and returns false when the dictionary reports no key
        /// collection.
        /// </summary>
        private static bool hasKey(PdfDictionary dictionary, PdfName dictionaryKey)
        {
            if (dictionary.Keys == null) return false;
            foreach (var key in dictionary.Keys)
            {
                if (key.Equals(dictionaryKey))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
