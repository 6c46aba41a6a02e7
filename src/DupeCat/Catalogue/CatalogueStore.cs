using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using DupeCat.Core;

namespace DupeCat.Catalogue
{
    /// <summary>
    /// Versioned, gzip-compressed, JSON-serialised duplicate catalogue.
    /// File extension: .dupecat.gz
    /// </summary>
    public static class CatalogueStore
    {
        private const int CurrentVersion = 1;
        private const string DefaultFileName = "DupeCat.dupecat.gz";

        // ── Save ──────────────────────────────────────────────────────────────

        /// <summary>Saves the scan results to a gzip-compressed JSON file (.dupecat.gz).</summary>
        public static void Save(string path, List<DuplicateGroup> groups, ScanOptions opts)
        {
            // Empty paths are reported as ArgumentNullException too; it derives from
            // ArgumentException.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var payload = new CataloguePayload
            {
                Version     = CurrentVersion,
                SavedAt     = DateTime.UtcNow,
                ScanOptions = opts,
                Groups      = groups
            };

            // Null properties are left out of the file; the fallbacks in Load restore missing
            // ScanOptions and Groups.
            var settings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.None, // Compact for smaller file size
                NullValueHandling = NullValueHandling.Ignore
            };

            string json = JsonConvert.SerializeObject(payload, settings);
            // The whole catalogue is held in memory as a string and again as bytes before
            // compression, so memory grows with catalogue size.
            byte[] rawBytes = Encoding.UTF8.GetBytes(json);

            // FileMode.Create replaces any existing file at path. The nested usings dispose gzip
            // before fileStream, which writes the gzip footer before the file closes.
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var gzip       = new GZipStream(fileStream, CompressionMode.Compress))
            {
                gzip.Write(rawBytes, 0, rawBytes.Length);
            }
        }

        // ── Load ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Loads a JSON catalogue file and returns the duplicate groups.
        /// Also populates <paramref name="optsUsed"/> with the options from the original scan.
        /// </summary>
        public static List<DuplicateGroup> Load(string path, out ScanOptions optsUsed)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Catalogue file not found.", path);

            string json;
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var gzip       = new GZipStream(fileStream, CompressionMode.Decompress))
            using (var reader     = new StreamReader(gzip, Encoding.UTF8))
            {
                // UTF-8 here must match the encoding used in Save.
                json = reader.ReadToEnd();
            }

            // Unknown JSON properties are skipped instead of failing the load.
            var settings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            var payload = JsonConvert.DeserializeObject<CataloguePayload>(json, settings);

            // JSON text of null or empty deserialises to null rather than throwing.
            if (payload == null)
                throw new InvalidDataException("Catalogue file is empty or corrupt.");

            // Only newer versions are rejected; older versions and a missing Version, which reads
            // as 0, still load.
            if (payload.Version > CurrentVersion)
                throw new InvalidDataException(
                    $"Catalogue version {payload.Version} is newer than this build (max {CurrentVersion}).");

            // Never returns null for either value; callers get empty defaults instead.
            optsUsed = payload.ScanOptions ?? new ScanOptions();
            return payload.Groups ?? new List<DuplicateGroup>();
        }

        // ── Helpers ───────────────────────────────────────────────────────────

        /// <summary>Deletes the catalogue file if it exists.</summary>
        public static void Purge(string path)
        {
            // Does nothing when the file is absent.
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>Returns the default catalogue path in the current directory.</summary>
        public static string DefaultCataloguePath() =>
            Path.Combine(Environment.CurrentDirectory, DefaultFileName);

        /// <summary>Gets the size of the file on disk, or 0 if it doesn't exist.</summary>
        public static long CatalogueFileSize(string path) =>
            File.Exists(path) ? new FileInfo(path).Length : 0L;

        // ── DTO (Outer Wrapper) ───────────────────────────────────────────────

        private class CataloguePayload
        {
            /// <summary>
            /// Absent in JSON, this stays 0 and passes the version check in Load.
            /// </summary>
            public int Version { get; set; }
            public DateTime SavedAt { get; set; }
            public ScanOptions? ScanOptions { get; set; }
            public List<DuplicateGroup>? Groups { get; set; }
        }
    }
}
