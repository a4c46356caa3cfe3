/*
 * Deserializes JSON for the abstract BioSessionModel into a concrete session class. ReadJson
 * buffers the object, reads its SessionType property case-insensitively, parses it to a
 * BioSessionTypes value, maps that value to one model class, and lets the serializer fill that
 * class. CanWrite is false, so serialization never goes through this converter. A null token
 * yields null, and a missing, unparsable or unmapped discriminator throws
 * JsonSerializationException.
 */
using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Bio sessions may arrive as any of the seven session types declared as <see cref="BioSessionModel"/>.
    /// This converter restores each one of them as its concrete class, based on the <c>SessionType</c> discriminator.
    /// </summary>
    internal class BioSessionModelConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(BioSessionModel);
        }

        /// <inheritdoc />
        public override bool CanWrite
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the whole object lets SessionType be read wherever it appears among the
            // properties before the concrete type is chosen.
            var obj = JObject.Load(reader);

            var typeToken = obj.GetValue("SessionType", StringComparison.OrdinalIgnoreCase);
            if (typeToken == null)
            {
                throw new JsonSerializationException("Missing 'SessionType' discriminator while deserializing BioSessionModel.");
            }

            BioSessionTypes type;
            // The match ignores case, so "liveness" parses as Liveness, and a numeric string
            // outside the mapped values falls through to the default case.
            if (!Enum.TryParse(typeToken.Value<string>(), true, out type))
            {
                throw new JsonSerializationException(string.Format("Unknown bio session type '{0}' while deserializing BioSessionModel.", typeToken));
            }

            Type concreteType;
            switch (type)
            {
                case BioSessionTypes.Liveness: concreteType = typeof(BioLivenessSessionModel); break;
                case BioSessionTypes.Enrollment: concreteType = typeof(BioEnrollmentSessionModel); break;
                case BioSessionTypes.Authentication: concreteType = typeof(BioAuthenticationSessionModel); break;
                case BioSessionTypes.Identification: concreteType = typeof(BioIdentificationSessionModel); break;
                case BioSessionTypes.IdentificationDocumentCapture: concreteType = typeof(BioIdentificationDocumentCaptureSessionModel); break;
                case BioSessionTypes.IdentificationDocumentFaceMatching: concreteType = typeof(BioIdentificationDocumentFaceMatchingSessionModel); break;
                case BioSessionTypes.VideoIdentification: concreteType = typeof(BioVideoIdentificationSessionModel); break;
                default:
                    throw new JsonSerializationException(string.Format("Unsupported bio session type '{0}'. Update the TelreTo client to a version that supports it.", type));
            }

            // Passing the same serializer keeps its settings and other converters in effect for
            // the concrete type.
            return obj.ToObject(concreteType, serializer);
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
