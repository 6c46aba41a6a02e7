/*
 * Walks a local or network path and yields a FileEntry for each file that passes the hidden,
 * system and reparse-point filters in ScanOptions. Each entry holds the file's full path, size,
 * UTC write time and provider name. EnumerateFiles is a lazy iterator: a single-file root yields
 * one entry, and a directory root is explored depth-first with an explicit stack. Every filesystem
 * call is wrapped, so an unreadable directory, listing or file is skipped rather than ending the
 * scan. BuildEntry applies the filters, and NormalisePath adds the extended-length prefix to long
 * roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using DupeCat.Core;

namespace DupeCat.Filesystem
{
    /// <summary>
    /// The built-in, zero-dependency filesystem provider.
    /// All DLL-plugin providers should follow this same pattern.
    /// </summary>
    public class NativeProvider : IFileSystemProvider
    {
        public string ProviderName => "Native OS";

        /// <summary>Claims any root that isn't a CUDA device path.</summary>
        public bool CanHandle(string root)
        {
            // Null or empty roots are refused.
            if (string.IsNullOrEmpty(root)) return false;
            // Claim anything that ISN'T the CUDA virtual device
            // (keeps CudaProvider from being asked to enumerate drive letters)
            return !root.StartsWith(@"\\.\", StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<FileEntry> EnumerateFiles(string root, ScanOptions options)
        {
            var stack = new Stack<string>();

            // Normalise to extended-length path (\\?\) to bypass MAX_PATH (260 chars)
            root = NormalisePath(root);

            // Determine whether root is a file or directory
            bool rootIsDir = Directory.Exists(root);
            bool rootIsFile = !rootIsDir && File.Exists(root);

            // A root that is neither an existing directory nor an existing file yields nothing.
            if (!rootIsDir && !rootIsFile) yield break;

            if (rootIsFile)
            {
                var entry = BuildEntry(root, options);
                if (entry != null) yield return entry;
                yield break;
            }

            // The stack makes the walk depth-first: the last child pushed is the next directory
            // listed.
            stack.Push(root);

            while (stack.Count > 0)
            {
                string dir = stack.Pop();

                // Enumerate files in this directory
                IEnumerable<string> files;
                // A directory that cannot be listed contributes no files, but its subdirectories
                // are still tried below.
                try { files = Directory.EnumerateFiles(dir); }
                catch { files = null; }

                if (files != null)
                {
                    IEnumerator<string> fenum = null;
                    try { fenum = files.GetEnumerator(); }
                    catch { }

                    // Disposed also when the caller stops iterating early.
                    if (fenum != null) using (fenum)
                    {
                        while (true)
                        {
                            bool fhasNext;
                            // A failure while advancing stops this directory's files; entries
                            // already yielded stand, and the walk moves on to subdirectories.
                            try { fhasNext = fenum.MoveNext(); }
                            catch { break; }
                            if (!fhasNext) break;
                            // All files of a directory are yielded before its subdirectories are
                            // pushed.
                            var entry = BuildEntry(fenum.Current, options);
                            if (entry != null) yield return entry;
                        }
                    }
                }

                // Push child directories
                IEnumerable<string> dirs;
                // A listing error here likewise drops only this directory's children.
                try { dirs = Directory.EnumerateDirectories(dir); }
                catch { dirs = null; }

                if (dirs != null)
                {
                    IEnumerator<string> denum = null;
                    try { denum = dirs.GetEnumerator(); }
                    catch { }

                    if (denum != null)
                    {
                        while (true)
                        {
                            bool dhasNext;
                            try { dhasNext = denum.MoveNext(); }
                            catch { break; }
                            if (!dhasNext) break;
                            var child = denum.Current;
                            // With FollowReparsePoints off, a child whose attributes cannot be
                            // read is skipped along with reparse-point directories.
                            if (!options.FollowReparsePoints)
                            {
                                // Skip junction points to avoid infinite loops
                                try
                                {
                                    var di = new DirectoryInfo(child);
                                    if ((di.Attributes & FileAttributes.ReparsePoint) != 0)
                                        continue;
                                }
                                catch { continue; }
                            }
                            stack.Push(child);
                        }
                        // Released once the children are pushed, including after a failed advance
                        // ends the loop.
                        denum.Dispose();
                    }
                }
            }
        }

        private FileEntry BuildEntry(string path, ScanOptions options)
        {
            try
            {
                var fi = new FileInfo(path);
                // A file that vanished between listing and this call is dropped.
                if (!fi.Exists) return null;

                // Respect attribute filters
                if (options.SkipHidden && IsHidden(fi.Attributes)) return null;
                if (options.SkipSystem && IsSystem(fi.Attributes)) return null;
                // Reparse-point files are excluded unless the options follow them, matching the
                // rule for directories.
                if ((fi.Attributes & FileAttributes.ReparsePoint) != 0 && !options.FollowReparsePoints)
                    return null;

                // The write time is taken in UTC; any exception while reading these properties
                // makes the method return null.
                return new FileEntry
                {
                    FullPath = fi.FullName,
                    Size = fi.Length,
                    LastModified = fi.LastWriteTimeUtc,
                    ProviderName = ProviderName
                };
            }
            catch { return null; }
        }

        private static bool IsHidden(FileAttributes attr) =>
            (attr & FileAttributes.Hidden) != 0;

        private static bool IsSystem(FileAttributes attr) =>
            (attr & FileAttributes.System) != 0;

        /// <summary>Prepend \\?\ for paths exceeding MAX_PATH (260).</summary>
        private static string NormalisePath(string path)
        {
            // Paths of up to 259 characters are returned unchanged.
            if (path.Length < 260) return path;
            if (path.StartsWith(@"\\?\")) return path;
            // A long UNC path such as \\server\share\... takes the \\?\UNC\ form, dropping its two
            // leading backslashes.
            if (path.StartsWith(@"\\"))
                return @"\\?\UNC\" + path.Substring(2);
            // A long drive path such as C:\... becomes \\?\C:\...
            return @"\\?\" + path;
        }
    }
}
