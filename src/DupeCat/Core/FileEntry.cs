using System;
using System.IO;
using Newtonsoft.Json;

namespace DupeCat.Core
{
    /// <summary>
    /// Represents a single file discovered during a scan.
    /// </summary>
    [Serializable]
    public class FileEntry
    {
        public string FullPath { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>Hash of the first N bytes. Null until computed.</summary>
        public string PartialHash { get; set; }

        /// <summary>Hash of entire file contents. Null until computed.</summary>
        public string FullHash { get; set; }

        /// <summary>
        /// Not persisted, so it is always false after deserialisation.
        /// </summary>
        [JsonIgnore]
        public bool HashedWithCuda { get; set; }

        /// <summary>The IFileSystemProvider that yielded this entry.</summary>
        public string ProviderName { get; set; }

        /// <summary>False if this is a hardlink or symlink to the canonical file.</summary>
        public bool IsCanonical { get; set; }

        [JsonIgnore]
        public string FileName => Path.GetFileName(FullPath);

        [JsonIgnore]
        public string Directory => Path.GetDirectoryName(FullPath);

        [JsonIgnore]
        public string Extension => Path.GetExtension(FullPath).ToUpperInvariant();

        [JsonIgnore]
        public string SizeFormatted => FormatSize(Size);

        /// <summary>
        /// Uses 1024-based units. Example: 1536 gives "1.5 KB"; 1073741824 gives "1.00 GB".
        /// Negative values fall into the byte branch.
        /// </summary>
        public static string FormatSize(long bytes)
        {
            if (bytes < 1024L) return bytes + " B";
            if (bytes < 1024L * 1024) return (bytes / 1024.0).ToString("F1") + " KB";
            if (bytes < 1024L * 1024 * 1024) return (bytes / (1024.0 * 1024)).ToString("F1") + " MB";
            if (bytes < 1024L * 1024 * 1024 * 1024) return (bytes / (1024.0 * 1024 * 1024)).ToString("F2") + " GB";
            return (bytes / (1024.0 * 1024 * 1024 * 1024)).ToString("F2") + " TB";
        }

        public override string ToString() => $"{FileName} [{SizeFormatted}]";
    }
}
