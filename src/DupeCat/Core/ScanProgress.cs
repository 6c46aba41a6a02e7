using System.Linq;

namespace DupeCat.Core
{
    /// <summary>
    /// Represents a snapshot of the scanning pipeline state passed from worker to UI thread.
    /// </summary>
    public class ScanProgress
    {
        /// <summary>
        /// Members take implicit ordinals 0 to 3, with Scanning as the zero value, so a new
        /// ScanProgress starts in Scanning.
        /// </summary>
        public enum Phase { Scanning, Complete, Cancelled, Error }

        public Phase CurrentPhase { get; set; }
        public long FilesEnumerated { get; set; }
        public long FilesPartialHashed { get; set; }
        public long FilesFullHashed { get; set; }
        public long DuplicateGroups { get; set; }
        public long WastedBytes { get; set; }
        public string? CurrentFile { get; set; }
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Derived progress percentage for UI progress bars; always -1 (no finite total).
        /// </summary>
        public int ProgressPercent
        {
            get
            {
                // Callers should treat a negative value as "indeterminate" and never scale a bar
                // by it.
                return -1;
            }
        }

        /// <summary>
        /// Human-readable status line.
        /// </summary>
        public string StatusText
        {
            get
            {
                switch (CurrentPhase)
                {
                    case Phase.Scanning:
                        // Partial and full hash counts are summed, so a file hashed both ways
                        // counts twice: 10 partial plus 4 full shows "14 hashes".
                        return $"Scanning... {FilesEnumerated:N0} found | {FilesPartialHashed + FilesFullHashed:N0} hashes | {DuplicateGroups} groups, {FileEntry.FormatSize(WastedBytes)} wasted";
                    case Phase.Complete:
                        return $"Done — {DuplicateGroups} duplicate groups, {FileEntry.FormatSize(WastedBytes)} recoverable";
                    case Phase.Cancelled:
                        return "Scan cancelled.";
                    case Phase.Error:
                        // A null ErrorMessage concatenates as empty, giving just "Error: ".
                        return "Error: " + ErrorMessage;
                    default:
                        // Reached only by integers cast to Phase that match no member.
                        return string.Empty;
                }
            }
        }
    }
}
