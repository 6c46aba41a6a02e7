using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DupeCat.Core
{
    /// <summary>
    /// A collection of FileEntry objects that all share an identical FullHash.
    /// </summary>
    [Serializable]
    public class DuplicateGroup
    {
        /// <summary>
        /// Shared full hash of every file in the group.
        /// </summary>
        public string Hash { get; set; }

        [JsonIgnore]
        public bool HashedWithCuda { get; set; }

        public List<FileEntry> Files { get; set; }
        public DateTime ScannedAt { get; set; }

        // ── Derived ───────────────────────────────────────────────────────────

        public long FileSize => Files?.Count > 0 ? Files[0].Size : 0;
        /// <summary>
        /// Zero when Files is null, so the derived sizes below never throw.
        /// </summary>
        public int  Count    => Files?.Count ?? 0;

        /// <summary>Bytes wasted by keeping all but one copy.</summary>
        public long WastedBytes => FileSize * Math.Max(0, Count - 1);

        public string WastedFormatted => FileEntry.FormatSize(WastedBytes);

        /// <summary>Returns the canonical (first-found) file, or the first entry if none marked.</summary>
        public FileEntry Canonical =>
            Files?.FirstOrDefault(f => f.IsCanonical) ?? Files?.FirstOrDefault();

        /// <summary>Returns all files that are not the canonical copy.</summary>
        public IEnumerable<FileEntry> Duplicates
        {
            get
            {
                var canonical = Canonical;
                // Throws if Files is null, unlike the other members. Compares by reference, so
                // only that one instance is left out.
                return Files.Where(f => f != canonical);
            }
        }

        public DuplicateGroup()
        {
            Files = new List<FileEntry>();
            ScannedAt = DateTime.UtcNow;
        }

        public override string ToString() =>
            $"Group [{(Hash != null && Hash.Length >= 8 ? Hash.Substring(0, 8) : "?")}…] × {Count} files, {WastedFormatted} wasted";
    }
}
