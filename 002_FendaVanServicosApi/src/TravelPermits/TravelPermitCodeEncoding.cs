/*
 * Turns TravelPermitCodeData into a compact text of fields joined by '/' and reads such text back.
 * Encode and EncodeTbs both build the body through writeBody, and Encode only appends the
 * signature as one more field, so a finished code is the EncodeTbs text, a '/', then the
 * signature. Decode splits on '/' and readBody dequeues fields in the same order writeBody adds
 * them, so the two must change together. Integers and day counts become BASE32 digits lowest bits
 * first, byte arrays a most-significant-first bit stream in BASE32, and strings an upper-case
 * alphanumeric form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace FendaVan.Servicos.Api.TravelPermits
{
    /// <summary>
    /// Optimized minimal encoding for travel permit codes. 
    /// </summary>
    public static class TravelPermitCodeEncoding
    {
        const int MaxInt10 = 0x400; //10 bits
        const int MaxInt20 = 0x100000; //20 bits

        /// <summary>
        /// Day zero for every date field: dates are stored as whole days after it, so Epoch itself
        /// encodes as an empty field.
        /// </summary>
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        //table used for accentless alphanumeric text fields
        const string AlphanumericTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// These markers, the table characters and the BASE32 table all differ from FieldSeparator,
        /// so no encoded field can contain '/' and splitting on it never cuts a field in two.
        /// </summary>
        const char UnsupportedCharMarker = '-';
        const char SpaceMarker = '+';

        /// <summary>
        /// Encode fields using this character
        /// </summary>
        const char FieldSeparator = '/';

        //empty strings are encoded with this character
        const string EmptyStringMarker = "-";

        //table for binary and integer conversino to BASE32.
        const string Base32Table = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        const byte Base32Mask = 0x1F;

        /// <summary>
        /// Built once from Base32Table by the static constructor: char to 5-bit value for decoding,
        /// value 0 to 31 to char for encoding.
        /// </summary>
        static readonly Dictionary<char, int> Base32Values;
        static readonly Dictionary<int, char> Base32Chars;

        static TravelPermitCodeEncoding()
        {
            Base32Values = new Dictionary<char, int>();
            Base32Chars = new Dictionary<int, char>();

            for (int i = 0; i < Base32Table.Length; i++)
            {
                var c = Base32Table[i];
                Base32Values[c] = i;
                Base32Chars[i] = c;
            }
        }

        /// <summary>
        /// Encode a travel permit to it's final text format. Must contain or be summed with a valid signature.
        /// </summary>
        public static string Encode(TravelPermitCodeData data)
        {
            // A null Signature throws ArgumentException, but only after writeBody has checked the
            // required people.
            List<string> result = new List<string>();

            writeBody(result, data);

            result.Add(encode(data.Signature ?? throw new ArgumentException($"The property {nameof(data.Signature)} cannot be null")));

            return encodeFields(result);
        }

        /// <summary>
        /// To-be-signed portion. Encodes the permit body, excluding the signature.
        /// </summary>
        public static byte[] EncodeTbs(TravelPermitCodeData data)
        {
            // Same body as Encode without the signature; every emitted character is ASCII, so
            // Encoding.ASCII keeps each one as a single byte.
            List<string> fields = new List<string>();

            writeBody(fields, data);

            return Encoding.ASCII.GetBytes(encodeFields(fields));
        }

        /// <summary>
        /// Adds 19 fields in fixed order: Guid bytes, expiration days, CustodianA (name, ID number,
        /// issuer, type), CustodianB (same four), Minor (three identity fields, birth date,
        /// gender), Escort (three) and SigningKey.
        /// </summary>
        private static void writeBody(List<string> fields, TravelPermitCodeData permit)
        {
            fields.Add(encode(permit.Id.ToByteArray()));
            fields.Add(encode(permit.ExpirationDate));

            write(fields, permit.CustodianA ?? throw new ArgumentException($"The property {nameof(permit.CustodianA)} cannot be null"));
            // A missing CustodianB is written from a default CustodianCodeData, so its text fields
            // become '-' and Decode returns a non-null custodian with empty strings rather than
            // null.
            write(fields, permit.CustodianB ?? new CustodianCodeData());

            write(fields, permit.Minor ?? throw new ArgumentException($"The property {nameof(permit.Minor)} cannot be null"));
            write(fields, permit.Escort ?? throw new ArgumentException($"The property {nameof(permit.Escort)} cannot be null"));

            fields.Add(encode(permit.SigningKey));
        }

        private static void write(List<string> fields, PersonCodeData person)
        {
            fields.Add(encode(person.Name));
            fields.Add(encode(person.IDNumber));
            fields.Add(encode(person.IDIssuer));
        }

        private static void write(List<string> fields, CustodianCodeData custodian)
        {
            // The cast selects the PersonCodeData overload, writing the shared three fields before
            // the subtype's own, the order readPerson followed by readCustodian or readMinor
            // expects.
            write(fields, (PersonCodeData)custodian);
            fields.Add(encode(custodian.Type));
        }

        private static void write(List<string> fields, MinorCodeData minor)
        {
            write(fields, (PersonCodeData)minor);
            fields.Add(encode(minor.BirthDate));
            fields.Add(encode(minor.Gender));
        }

        private static string encodeFields(List<string> fields) => string.Join(FieldSeparator.ToString(), fields);

        /// <summary>
        /// Write read a 5-bit value as a BASE32 char, appending it to the string builder
        /// </summary>
        private static void writeBase32Char(StringBuilder sb, int v)
        {
            // Only 0 to 31 are keys of Base32Chars; callers pass a masked value or a five-bit
            // group, and any other value ends in ArgumentOutOfRangeException.
            if (!Base32Chars.TryGetValue(v, out char c))
            {
                throw new ArgumentOutOfRangeException($"The argument {v} is out of range");
            }

            sb.Append(c);
        }

        //integer values are encoded as BASE32 chars, least significant 5 bits first
        private static string encode(int value)
        {
            StringBuilder sb = new StringBuilder();

            // Example: 1000 & 31 = 8 gives 'I', 1000 >> 5 = 31 gives '7', so 1000 becomes "I7";
            // decodeInt32 rebuilds 8 | 31 << 5 = 1000. Zero gives an empty field, read back as 0.
            for (; value > 0; value >>= 5)
            {
                writeBase32Char(sb, value & 0x1F);
            }

            return sb.ToString();
        }

        //only ASCII is supported for string values, since the returned codes are meant to be encoded in QR format
        //with non-ascii chars being either replaced or simply omitted.
        private static string encode(string s)
        {
            StringBuilder sb = new StringBuilder();

            //remove accents and convert to upper case
            s = removeDiacritics(s ?? "").ToUpper();

            //only alphanumeric chars are encoded, and spaces are reflected.
            //Other unicode chars are removed or replaced.
            foreach (var c in s)
            {
                // Any other character, such as '/', '.' or 'Ø', becomes '-', and decodeString does
                // not restore it.
                sb.Append(
                    AlphanumericTable.Contains(c) ? c
                    : c == ' ' ? SpaceMarker
                    : UnsupportedCharMarker
                );
            }

            //empty strings must be encoded using a special marker
            return sb.Length > 0 ? sb.ToString() : EmptyStringMarker;
        }

        private static string encode(DateTime date)
        {
            // Only the calendar day is kept: a time 32 days after Epoch, at any hour, encodes as
            // "AB" (digits 0 then 1) and decodes to midnight of that day.
            if (date.Date < Epoch)
                throw new InvalidOperationException($"Cannot encode dates before {Epoch}");

            return encode((date.Date - Epoch).Days);
        }

        //Binary data is written as array int conversion values.
        private static string encode(byte[] value)
        {
            List<int> result = new List<int>();

            int t = 0;
            int n = 0;

            //bit-to-bit copy
            foreach (var bv in value)
            {
                for (byte m = 0x80; m > 0; m >>= 1)
                {
                    t = (t << 1) | ((bv & m) == 0 ? 0 : 1);

                    if (++n == 5)
                    {
                        result.Add(t);
                        t = 0;
                        n = 0;
                    }
                }
            }

            //last incomplete value
            if (n > 0)
            {
                // The leftover bits are shifted left and zero-padded: 0xFF's last three bits
                // become 11100 = 28, '4', so it encodes as "74". Padding is under five bits, so
                // decodeBinary never forms an extra byte: a 16-byte Guid takes 26 chars and
                // returns 16 bytes.
                result.Add(t << (5 - n));
            }

            StringBuilder sb = new StringBuilder();
            result.ForEach(v => writeBase32Char(sb, v));
            return sb.ToString();
        }

        /// <summary>
        /// One letter per known type; any other value is written '-', and decodeCustodianType reads
        /// it, or any unknown letter, as Unspecified. encode(Genders) follows the same scheme.
        /// </summary>
        private static string encode(CustodianTypes t)
        {
            switch (t)
            {
                case CustodianTypes.Father: return "F";
                case CustodianTypes.Mother: return "M";
                case CustodianTypes.Tutor: return "T";
                case CustodianTypes.Guardian: return "G";
                default: return "-";
            }
        }

        private static string encode(Genders g)
        {
            switch (g)
            {
                case Genders.Male: return "M";
                case Genders.Female: return "F";
                default: return "-";
            }
        }

        private static string removeDiacritics(string s)
        {
            // FormD splits an accented letter into its base letter and combining marks, the marks
            // are filtered out and FormC recomposes the rest, so 'é' becomes 'e' and 'ç' becomes
            // 'c'.
            var withoutMarks = new string(s.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            return withoutMarks.Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Decode a textual travel permit code to valid structured data.
        /// </summary>
        public static TravelPermitCodeData Decode(string code)
        {
            // Needs the 19 body fields plus the signature; Queue.Dequeue throws
            // InvalidOperationException when fields run out, and any fields after the twentieth
            // are left unread.
            var fields = decodeFields(code);
            var result = readBody(fields);
            result.Signature = decodeBinary(fields.Dequeue());
            return result;
        }

        private static TravelPermitCodeData readBody(Queue<string> fields)
        {
            // Object initializer assignments run in written order, which is what ties this dequeue
            // sequence to writeBody's field order.
            return new TravelPermitCodeData
            {
                Id = new Guid(decodeBinary(fields.Dequeue())),
                ExpirationDate = decodeDate(fields.Dequeue()),
                CustodianA = readCustodian(fields),
                CustodianB = readCustodian(fields),
                Minor = readMinor(fields),
                Escort = readPerson(fields),
                SigningKey = decodeInt32(fields.Dequeue())
            };
        }

        private static PersonCodeData readPerson(Queue<string> fields)
        {
            return readPerson(fields, new PersonCodeData());
        }

        private static T readPerson<T>(Queue<string> fields, T person) where T : PersonCodeData
        {
            person.Name = decodeString(fields.Dequeue());
            person.IDNumber = decodeString(fields.Dequeue());
            person.IDIssuer = decodeString(fields.Dequeue());
            return person;
        }

        private static CustodianCodeData readCustodian(Queue<string> fields)
        {
            var result = readPerson(fields, new CustodianCodeData());
            result.Type = decodeCustodianType(fields.Dequeue());
            return result;
        }

        private static MinorCodeData readMinor(Queue<string> fields)
        {
            var result = readPerson(fields, new MinorCodeData());
            result.BirthDate = decodeDate(fields.Dequeue());
            result.Gender = decodeGender(fields.Dequeue());
            return result;
        }

        private static Queue<string> decodeFields(string fields) => new Queue<string>(fields.Split(FieldSeparator));

        /// <summary>
        /// Read a BASE32 string and yields the converted 5-bit values.
        /// </summary>
        private static IEnumerable<int> readBase32(string s)
        {
            foreach (var c in s)
            {
                // Lowercase letters, '0', '1', '8', '9', '-' and '+' are not in the table and
                // throw; an empty field yields no values, so decodeInt32 returns 0 and
                // decodeBinary an empty array.
                if (!Base32Values.TryGetValue(c, out int value))
                {
                    throw new InvalidOperationException($"Invalid Base32 character: '{c}'");
                }

                yield return value;
            }
        }
        /// <summary>
        /// Reads an int20 value from a string
        /// </summary>
        private static int decodeInt32(string s)
        {
            int result = 0;
            int n = 0;

            foreach (var v in readBase32(s))
            {
                result |= v << n;
                n += 5;
            }

            return result;
        }

        /// <summary>
        /// Only a field that is exactly "-" becomes empty; a '-' inside a longer field stays,
        /// because it stands for an unsupported character.
        /// </summary>
        private static string decodeString(string s) => s == EmptyStringMarker ? "" : s.Replace(SpaceMarker, ' ');

        private static DateTime decodeDate(string s) => Epoch.AddDays(decodeInt32(s));

        private static byte[] decodeBinary(string s)
        {
            int n = 0;
            int c = 0;
            MemoryStream ms = new MemoryStream();

            foreach (var v in readBase32(s))
            {
                // The mask starts at 0x10 because each value holds five bits; every eight
                // collected bits become one byte, and the fewer than eight padding bits left over
                // are dropped.
                for (byte m = 0x10; m > 0; m >>= 1)
                {
                    n = (n << 1) | ((v & m) == 0 ? 0 : 1);
                    if (++c == 8)
                    {
                        ms.WriteByte((byte)n);
                        n = 0;
                        c = 0;
                    }
                }
            }

            return ms.ToArray();
        }

        private static CustodianTypes decodeCustodianType(string s)
        {
            switch (s)
            {
                case "F": return CustodianTypes.Father;
                case "M": return CustodianTypes.Mother;
                case "T": return CustodianTypes.Tutor;
                case "G": return CustodianTypes.Guardian;
                default: return CustodianTypes.Unspecified;
            }
        }

        private static Genders decodeGender(string s)
        {
            switch (s)
            {
                case "M": return Genders.Male;
                case "F": return Genders.Female;
                default: return Genders.Unspecified;
            }
        }
    }
}
