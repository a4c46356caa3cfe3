using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Pades.Valdeza;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza
{
    /// <summary>
    /// Classe auxiliar que estende o PdfReader e registra as referências de cada revisão do PDF
    /// </summary>
    internal class PdfReaderRevision : XReferencesPdfReader
    {
        private LazyLoadedValue lazyXReferencesObject;
        private LazyLoadedValue lazyReferences;

        /// <summary>
        /// Dicionário de referências indexadas pelo número do objeto
        /// </summary>
        private readonly Dictionary<int, List<XRefElement>> allXReferencesByObjectsNumber = new Dictionary<int, List<XRefElement>>();

        /// <summary>
        /// Guarda status de carregamento de cada versão do xref existente no PDF.
        /// Utilizado para saber quais objetos de stream de referências ao objeto
        /// de referências cruzadas já foram carregados ou não.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, bool>> allXReferenceObjectsStreams = new Dictionary<int, Dictionary<int, bool>>();


        /// <summary>
        /// Construtor da instância do PdfReader
        /// </summary>
        public PdfReaderRevision(byte[] pdf) : base(pdf)
        {

        }

        /// <summary>
        /// Referências de todas as revisões indexadas pelo número do objeto, com os objetos carregados
        /// </summary>
        public Dictionary<int, List<XRefElement>> XReferences =>
            lazyXReferencesObject.GetValue(loadXReferencesObjects, true);

        /// <summary>
        /// Referências de todas as revisões, ordenadas pelo deslocamento
        /// </summary>
        public List<XRefElement> RevisionElements => lazyReferences.GetValue(orderedReferences, true);

        /// <summary>
        /// Retorna o dicionário de referências indexadas pelo número do objeto
        /// </summary>
        private Dictionary<int, List<XRefElement>> getXReferences()
        {
            return allXReferencesByObjectsNumber;
        }

        /// <summary>
        /// Retorna o status de carregamento das tabelas de referências em stream
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> getXReferenceObjectsStreams()
        {
            return allXReferenceObjectsStreams;
        }

        /// <summary>
        /// Carrega os objetos de todas as referências e das tabelas em stream,
        /// retornando o dicionário de referências.
        /// </summary>
        private Dictionary<int, List<XRefElement>> loadXReferencesObjects()
        {
            
            // References are read in file-offset order so the shared tokeniser moves forward
            // through the file instead of jumping back and forth.
            foreach (var reference in getXReferences().SelectMany(refe => refe.Value)
                .OrderBy(refe => refe.Offset))
            {
                readObject(reference);
            }

            // Object streams are handled after the plain objects because locating them depends on
            // the PrStream objects that the loop above has just read.
            foreach (var tableToLoad in getXReferenceObjectsStreams())
            {
                loadStreamReference(tableToLoad.Key, tableToLoad.Value);
            }

            return getXReferences();
        }

        /// <summary>
        /// Carrega tabela de referências de um objeto cujo o stream é conhecido
        /// </summary>
        private void loadStreamReference(int offset, Dictionary<int, bool> streamReference)
        {
            var currentOffset = offset;

            // Any failure while locating or parsing the object stream is swallowed, so one damaged
            // revision leaves its entries unloaded instead of aborting the whole scan.
            try
            {
                // Nothing is read unless at least one entry in this table is still marked true,
                // that is, announced by the cross-reference stream but not yet loaded from an
                // object stream.
                if (!streamReference.Any(r => r.Value)) return;

                // The offset of the table is used as the key into the object-number dictionary, so
                // the lookup only succeeds when an object with that number has been registered.
                if (!allXReferencesByObjectsNumber.TryGetValue(currentOffset, out var objectsOffSetCurrent))
                    return;

                if (!objectsOffSetCurrent.Any(refe => refe.PdfObject is PrStream))
                    return;

                // Among the stream objects found, the one with the highest stream offset whose
                // object number does not exceed the table offset is chosen; null entries are
                // skipped before the cast.
                var streamObjects = objectsOffSetCurrent.Where(refe => refe != null && refe.PdfObject is PrStream)
                    .OrderByDescending(refe => ((PrStream)refe.PdfObject).Offset)
                    .FirstOrDefault(refe => refe.Number <= currentOffset)?
                    .PdfObject as PrStream;

                if (streamObjects == null) return;

                // Only the positions still flagged true are passed on, so entries already filled
                // from an earlier pass are not read a second time.
                var numLoad = streamReference.Where(r => r.Value).Select(r => r.Key).ToList();

                readObjectStream(streamObjects, numLoad, currentOffset);
            }
            catch
            {
                /* não carrega */
            }
        }

        /// <summary>
        /// lê objeto não presente em streams
        /// </summary>
        /// <param name="reference">referência a ser lida</param>
        private bool readObject(XRefElement reference)
        {
            try
            {
                // An object that is already attached is not parsed again, so calling this more
                // than once is harmless.
                if (reference.PdfObject != null)
                    return true;

                // Offsets of zero or less, and generations above zero, are not read and are
                // reported as failures.
                if (reference.Offset <= 0 || reference.Generation > 0)
                {
                    return false;
                }

                // The header at the offset must be "num gen obj"; anything else leaves the
                // reference without an object and returns false.
                Tokens.Seek(reference.Offset);
                Tokens.NextValidToken();

                if (Tokens.TokenType != PrTokeniser.TK_NUMBER)
                {
                    return false;
                }

                var num = Tokens.IntValue;
                Tokens.NextValidToken();

                if (Tokens.TokenType != PrTokeniser.TK_NUMBER)
                {
                    return false;
                }

                var gen = Tokens.IntValue;
                Tokens.NextValidToken();

                if (!Tokens.StringValue.Equals("obj"))
                {
                    return false;
                }

                // The parsed object records the offset, number and generation it was actually read
                // from, which may differ from those in the reference if the file is inconsistent.
                reference.PdfObject = ReadPrObject();
                reference.PdfObject.ReadOffset = reference.Offset;
                reference.PdfObject.ReadNumber = num;
                reference.PdfObject.ReadGeneration = gen;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// lê objeto seus atributos e objetos referenciados por um stream
        /// </summary>
        /// <param name="stream">stream a ser processado</param>
        /// <param name="numLoad">Lista de números de objeto a serem carregados</param>
        /// <param name="offset">Deslocamento do stream tratado na tabela de referências</param>
        private void readObjectStream(PrStream stream, IList<int> numLoad, int offset)
        {
            // A missing stream or an empty list of positions returns early without touching the
            // tokeniser.
            if (stream == null || numLoad == null || numLoad.Count == 0)
            {
                return;
            }

            var first = ((PdfDictionary)stream).GetAsNumber(PdfName.First).IntValue;
            var n = ((PdfDictionary)stream).GetAsNumber(PdfName.N).IntValue;
            var ab = GetStreamBytes(stream, Tokens.File);
            // The shared tokeniser is swapped for one over the decoded stream bytes and is always
            // restored in the finally block, even when the header is malformed.
            var saveTokens = Tokens;
            Tokens = new PrTokeniser(ab);

            try
            {
                var address = new int[n];
                var objNumber = new int[n];
                var ok = true;

                // The stream header holds n pairs of (object number, relative offset); every
                // offset is shifted by /First so it points into the decoded bytes. For example,
                // with /First 40 and a pair "12 15", object 12 starts at byte 55.
                for (var k = 0; k < n; ++k)
                {
                    ok = Tokens.NextToken();

                    if (!ok)
                    {
                        break;
                    }

                    if (Tokens.TokenType != PrTokeniser.TK_NUMBER)
                    {
                        ok = false;
                        break;
                    }

                    objNumber[k] = Tokens.IntValue;
                    ok = Tokens.NextToken();

                    if (!ok)
                    {
                        break;
                    }

                    if (Tokens.TokenType != PrTokeniser.TK_NUMBER)
                    {
                        ok = false;
                        break;
                    }

                    address[k] = Tokens.IntValue + first;
                }

                // A truncated or non-numeric header means none of the addresses can be trusted, so
                // the whole stream is rejected.
                if (!ok)
                {
                    throw new InvalidPdfException("Error reading ObjStm");
                }

                for (var k = 0; k < n; k++)
                {
                    // numLoad holds positions inside the stream, not object numbers, so it is
                    // compared against the index k.
                    if (numLoad.Contains(k))
                    {
                        Tokens.Seek(address[k]);
                        var loadedObject = ReadPrObject();
                        // The recorded offset is the stream offset plus the offset inside the
                        // stream. It is only a key for lookup and not a real file position.
                        // Generation is always 0 for objects inside a stream.
                        CustomAddXReference(stream.Offset + address[k], objNumber[k], 0, loadedObject, false, true, offset, k);
                    }
                }
            }
            finally
            {
                Tokens = saveTokens;
            }
        }

        /// <summary>
        /// Adiciona referência no dictionary de referências para posterior processamento
        /// </summary>
        /// <param name="offset">Deslocamento do objeto</param>
        /// <param name="number">Número do objeto</param>
        /// <param name="generation">Geração do objeto</param>
        /// <param name="pdfObject">Objeto em si</param>
        /// <param name="isStream">Informa se o objeto está em um stream, sendo necessário checar na tabela de referências de objeto</param>
        /// <param name="isFromStream">Informa se esse objeto foi adicionado por um stream de objetos</param>
        /// <param name="offsetStreams">Deslocamento da lista de referências que enumerou o stream contendo o objeto</param>
        /// <param name="numStreams">Número de posição do objeto dentro do array presente no stream</param>
        protected override void CustomAddXReference(int offset, int number, int generation, PdfObject pdfObject = null,
            bool isStream = false, bool isFromStream = false, int? offsetStreams = null, int? numStreams = null)
        {
            // The base reader is updated first, then the local indexes, so both see every
            // reference.
            base.CustomAddXReference(offset, number, generation, pdfObject, isStream, isFromStream, offsetStreams, numStreams);

            Dictionary<int, bool> statusCurrent = null;

            /*
             * Armazena referência no objeto que descreve tabela que informa as
             * posições válidas dentro da vesão corrente de xref.
             */
            if (isStream)
            {
                if (!allXReferenceObjectsStreams.TryGetValue(generation, out statusCurrent))
                {
                    statusCurrent = new Dictionary<int, bool>();
                    allXReferenceObjectsStreams.Add(generation, statusCurrent);
                }

                statusCurrent[offset] = true;
                return;
            }

            // Once an object arrives from a stream, its position is marked false so that
            // loadStreamReference skips it on a later pass.
            if (isFromStream && allXReferenceObjectsStreams.TryGetValue(offsetStreams.Value, out statusCurrent))
            {
                statusCurrent[numStreams.Value] = false;
            }

            if (!allXReferencesByObjectsNumber.TryGetValue(number, out var refences))
            {
                refences = new List<XRefElement>();
                allXReferencesByObjectsNumber.Add(number, refences);
            }

            // Offset and number together identify one entry, so the same object found again in a
            // later revision at the same place is merged instead of added twice.
            var reference = refences.FirstOrDefault(refe =>
                refe.Offset == offset && refe.Number == number);

            if (reference == null)
            {
                refences.Add(new XRefElement
                {
                    Generation = generation,
                    Number = number,
                    Offset = offset,
                    IsFromStream = isFromStream,
                    PdfObject = pdfObject
                });

                return;
            }

            // A stored entry only gains an object; an object that is already set is never
            // replaced.
            if (reference.PdfObject == null && pdfObject != null)
            {
                reference.PdfObject = pdfObject;
                reference.IsFromStream = isFromStream;
            }
        }

        /// <summary>
        /// Retorna uma lista de todas as referências presentes no PDF, ordenadas pelo deslocamento
        /// </summary>
        private List<XRefElement> orderedReferences()
        {
            return XReferences
                .SelectMany(ojbRef => ojbRef.Value)
                .OrderBy(refer => refer.Offset)
                .ToList();
        }
    }
}
