/*
 * Stores a stream as a row in the Attachments table. The constructor gives the row a new GUID key,
 * a GZip-compressed copy of the bytes and a Base64 MD5 of the uncompressed bytes, which is indexed
 * for lookup. CopyTo decompresses the stored bytes back into a caller's stream.
 */
using SQLite;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    [Table("Attachments")]
    public class StoredAttachment
    {
        [PrimaryKey, MaxLength(255)]
        public string AttachmentID { get; set; }
        public byte[] CompressedFile { get; set; }
        [Indexed]
        public string MD5Hash { get; set; }

        static MD5 md5 = MD5.Create();

        public StoredAttachment()
        {
        }

        public StoredAttachment(Stream stream)
        {
            AttachmentID = Guid.NewGuid().ToString();
            CompressedFile = Compress(stream);
            // Compress has already read the stream to its end; ComputeHash seeks back to zero
            // first, so the stream must be seekable and the hash covers the full content.
            MD5Hash = ComputeHash(stream);
        }

        public static string ComputeHash(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            // MD5 yields 16 bytes, so the stored hash is always a 24-character Base64 string.
            return Convert.ToBase64String(md5.ComputeHash(stream));
        }

        public static byte[] Compress(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (MemoryStream outStream = new MemoryStream())
            {
                // The GZip stream is disposed before ToArray, so its trailing data is written into
                // outStream.
                using (GZipStream gzip = new GZipStream(outStream, CompressionMode.Compress))
                {
                    stream.CopyTo(gzip);
                    gzip.Flush();
                }
                outStream.Flush();
                return outStream.ToArray();
            }
        }

        public void CopyTo(Stream outStream)
        {
            using (MemoryStream inStream = new MemoryStream(CompressedFile))
            {
                inStream.Flush();
                using (GZipStream gzip = new GZipStream(inStream, CompressionMode.Decompress))
                {
                    gzip.Flush();
                    gzip.CopyTo(outStream);
                    outStream.Flush();
                }
            }
        }
    }
}
