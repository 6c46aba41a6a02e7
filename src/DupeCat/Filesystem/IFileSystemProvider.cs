using System.Collections.Generic;
using DupeCat.Core;

namespace DupeCat.Filesystem
{
    /// <summary>
    /// Interface for file system providers.
    /// Implementing this interface allows DupeCat to scan different filesystem types
    /// with provider-specific optimisations.
    /// </summary>
    public interface IFileSystemProvider
    {
        /// <summary>Provider display name (e.g. "NTFS")</summary>
        string ProviderName { get; }

        /// <summary>
        /// Returns true if this provider can handle the given root path.
        /// </summary>
        bool CanHandle(string root);

        /// <summary>
        /// Enumerates all files in the given root directory.
        /// </summary>
        IEnumerable<FileEntry> EnumerateFiles(string root, ScanOptions options);
    }
}
