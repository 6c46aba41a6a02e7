/*
 * Produces lowercase hex SHA-256 digests of a file, either over a leading byte range or over the
 * whole file, by streaming 64 KB chunks into an incremental hash. Both public methods call one
 * private routine, which returns null on access or I/O errors instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DupeCat.Core
{
    /// <summary>
    /// Computes SHA-256 hashes for file comparison.
    /// </summary>
    public static class Hasher
    {
        /// <summary>
        /// Serves both as the FileStream's internal buffer size and as the read buffer length, so
        /// each Read asks for at most 65536 bytes.
        /// </summary>
        private const int ChunkSize = 65536; // 64 KB

        /// <summary>Computes a partial hash over the first <paramref name="byteLimit"/> bytes.</summary>
        public static string ComputePartialHash(string path, int byteLimit)
            => ComputeHash(path, byteLimit, CancellationToken.None);

        /// <summary>Computes a full-file hash.</summary>
        public static string ComputeFullHash(string path, CancellationToken cancel)
            => ComputeHash(path, long.MaxValue, cancel);

        private static string ComputeHash(string path, long maxBytes, CancellationToken cancel = default)
        {
            try
            {
                using (var sha = new SHA256Managed())
                {
                    // FileOptions.SequentialScan hints the OS cache manager to read ahead
                    // serially, which is optimal for large binary files (SSD/HDD/Network).
                    using (var stream = new FileStream(
                        path,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read,
                        ChunkSize,
                        FileOptions.SequentialScan))
                    {
                        byte[] buffer = new byte[ChunkSize];
                        long remaining = maxBytes;
                        int iter = 0;

                        while (remaining > 0)
                        {
                            // Cancellation throws OperationCanceledException, which the catches
                            // below do not handle; the partial hash passes None and so cannot be
                            // cancelled.
                            cancel.ThrowIfCancellationRequested();
                            // Caps the last read at what remains of the limit; with a limit of
                            // 100000 bytes the reads ask for 65536 and then 34464 bytes.
                            int toRead = (int)Math.Min(buffer.Length, remaining);
                            int bytesRead = stream.Read(buffer, 0, toRead);
                            // End of file stops the loop early, so a file shorter than the limit
                            // is hashed whole and its partial hash equals its full hash.
                            if (bytesRead == 0) break;

                            sha.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                            remaining -= bytesRead;
                            iter++;
                            // Every 64 chunks, about 4 MB, the thread yields its time slice to
                            // other ready threads.
                            if (iter % 64 == 0)
                            {
                                Thread.Sleep(0);
                            }
                        }

                        // An empty final block completes the digest without adding bytes.
                        sha.TransformFinalBlock(buffer, 0, 0);
                        return BytesToHex(sha.Hash);
                    }
                }
            }
            catch (UnauthorizedAccessException) { return null; }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so a SHA-256 digest becomes 64 characters.
        /// </summary>
        private static string BytesToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
