/*
 * Converts objects to and from a text form: writing produces JSON compressed with gzip and encoded
 * as Base64, while reading accepts either that form or plain JSON text. Reading falls back to
 * plain parsing when Base64 decoding or gzip decompression fails. Both read paths install
 * NamespaceMigrationSerializationBinder, so type names stored under the older assembly still bind.
 * Hashes are MD5 digests of JSON written with default settings, with PR3Entry.LastModified blanked
 * out during hashing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// A utility class to read and write Json Ojbects that will automatically do compression and decompression on them.
    /// </summary>
    public static class SerializerAndCompressor
    {
        /// <summary>
        /// Serializes an object to a JSON string and compresses it into a Base64 string.
        /// </summary>
        /// <param name="obj">The object to serialize and compress.</param>
        /// <returns></returns>
        public static string SerializeAndCompress(object obj, JsonSerializerSettings settings = null)
        {
            using (var output = new MemoryStream())
            {
                using (var gzipOut = new GZipStream(output, CompressionMode.Compress))
                {
                    using (var writer = new StreamWriter(gzipOut))
                    {
                        var jsonWriter = new JsonTextWriter(writer);
                        (settings != null ? JsonSerializer.Create(settings) : JsonSerializer.Create())
                            .Serialize(jsonWriter, obj);
                        writer.Flush();
                    }
                }

                // The writer and gzip layers are disposed before this point so that the gzip
                // trailer reaches the buffer; disposing them also closes output, but
                // MemoryStream.ToArray still works on a closed stream.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        private static object DeserializeWithoutDecompress(string text, Type t, JsonSerializerSettings settings = null)
        {
            using (var output = new MemoryStream())
            {
                // StreamWriter encodes the text as UTF-8, and the stream is rewound so that the
                // reader starts at the first byte.
                var writer = new StreamWriter(output);
                writer.Write(text);
                writer.Flush();
                output.Seek(0, SeekOrigin.Begin);
                var jsonReader = new JsonTextReader(new StreamReader(output));

                try
                {
                    var serializer = settings != null ? JsonSerializer.Create(settings) : JsonSerializer.Create();
                    // This replaces any binder supplied in settings, so the namespace remapping
                    // always applies.
                    serializer.Binder = new NamespaceMigrationSerializationBinder();
                    return serializer.Deserialize(jsonReader, t);
                }
                catch (JsonException ex)
                {
                    // Only JSON errors become null; other exceptions propagate to the caller.
                    LoggingWrapper.Error("Could not deserialize JSON object", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Accepts a Base64 string of compressed JSON data and decompresses and deserializes it into 
        /// an object.
        /// </summary>
        /// <param name="text">Base64 string of compressed JSON data.</param>
        /// <param name="t">The type of the object encoded in the JSON stream.</param>
        /// <returns>The object in the JSON.</returns>
        public static object DecompressAndDeserialize(string text, Type t, JsonSerializerSettings settings = null)
        {
            // Null, empty or whitespace input yields null without any parsing.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            byte[] bytes = null;
            try
            {
                bytes = Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                // Text that is not valid Base64, such as {"a":1} with its braces and quotes, is
                // parsed as plain JSON instead.
                return DeserializeWithoutDecompress(text, t, settings);
            }

            using (var input = new MemoryStream(bytes))
            {
                input.Flush();

                try
                {
                    using (var gzipIn = new GZipStream(input, CompressionMode.Decompress))
                    {
                        var jsonReader = new JsonTextReader(new StreamReader(gzipIn));
                        var serializer = settings != null ? JsonSerializer.Create(settings) : JsonSerializer.Create();
                        serializer.Binder = new NamespaceMigrationSerializationBinder();
                        return serializer.Deserialize(jsonReader, t);
                    }
                }
                catch (InvalidOperationException)
                {
                    // Base64 text whose bytes do not form a gzip stream, such as plain JSON made
                    // only of Base64 characters, fails here or in the next catch and is reparsed
                    // as plain JSON.
                    return DeserializeWithoutDecompress(text, t, settings);
                }
                catch (InvalidDataException)
                {
                    return DeserializeWithoutDecompress(text, t, settings);
                }
                catch (JsonException ex)
                {
                    LoggingWrapper.Error("Could not deserialize JSON object", ex);
                    return null;
                }
            }    
        }

        /// <summary>
        /// A single MD5 instance is shared by all hash calls.
        /// </summary>
        private static MD5 md5 = MD5.Create();

        public static string GetObjectHash(object obj)
        {
            if (obj is PR3Entry)
            {
                return GetEntryHashInternal(obj as PR3Entry);
            }
            else
            {
                return GetObjectHashInternal(obj);
            }
        }

        private static string GetObjectHashInternal(object obj)
        {
            using (var output = new MemoryStream())
            {
                var writer = new StreamWriter(output);
                var jsonWriter = new JsonTextWriter(writer);
                JsonSerializer.Create().Serialize(jsonWriter, obj);
                writer.Flush();
                output.Seek(0, SeekOrigin.Begin);
                // The digest covers the UTF-8 JSON written with default settings, so the caller's
                // settings and binder play no part; the 16-byte digest becomes a 24-character
                // Base64 string.
                return Convert.ToBase64String(md5.ComputeHash(output));
            }
        }

        public static string GetEntryHashInternal(PR3Entry entry)
        {
            //The last modified value should not be serialized, store old value and set to null
            var date = entry.LastModified;
            // With LastModified set to null, its value does not affect the hash, so entries that
            // differ only there hash the same; the entry is changed during hashing and the old
            // value is restored afterwards.
            entry.LastModified = null;
            var hash = GetObjectHashInternal(entry);
            entry.LastModified = date;
            return hash;
        }
    }
}
