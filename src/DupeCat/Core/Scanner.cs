using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DupeCat.Filesystem;

namespace DupeCat.Core
{
    /// <summary>
    /// Runs the 3-stage SHA-256 hash funnel (size → partial hash → full hash) over the roots of
    /// the scan options, reusing and feeding the persistent hash cache.
    /// </summary>
    public class Scanner
    {
        /// <summary>Bytes read from the start of each file for the partial hash.</summary>
        private const int PartialHashBytes = 65536;

        private readonly ScanOptions _options;
        private readonly List<IFileSystemProvider> _providers;
        private readonly ScanProgress _progress = new ScanProgress();

        public Scanner(ScanOptions options, List<IFileSystemProvider> providers)
        {
            _options   = options;
            _providers = providers;
        }

        /// <summary>A copy of the current progress, safe to read from any thread.</summary>
        public ScanProgress Progress
        {
            get
            {
                lock (_progress)
                {
                    return new ScanProgress
                    {
                        CurrentPhase       = _progress.CurrentPhase,
                        FilesEnumerated    = _progress.FilesEnumerated,
                        FilesPartialHashed = _progress.FilesPartialHashed,
                        FilesFullHashed    = _progress.FilesFullHashed,
                        DuplicateGroups    = _progress.DuplicateGroups,
                        WastedBytes        = _progress.WastedBytes,
                        CurrentFile        = _progress.CurrentFile,
                        ErrorMessage       = _progress.ErrorMessage
                    };
                }
            }
        }

        /// <summary>
        /// Returns the duplicate groups; throws OperationCanceledException when cancelled, and
        /// passes any other error on after recording it in the progress.
        /// </summary>
        public List<DuplicateGroup> Run(CancellationToken cancel)
        {
            Thread thread = Thread.CurrentThread;
            ThreadPriority oldPriority = thread.Priority;
            try
            {
                thread.Priority = ToThreadPriority(_options.Intensity);
                List<DuplicateGroup> groups;
                using (HashCache cache = new HashCache())
                {
                    groups = FindGroups(cache, cancel);
                }
                Report(p => { p.CurrentPhase = ScanProgress.Phase.Complete; p.CurrentFile = null; });
                return groups;
            }
            catch (OperationCanceledException)
            {
                Report(p => p.CurrentPhase = ScanProgress.Phase.Cancelled);
                throw;
            }
            catch (Exception ex)
            {
                Report(p => { p.CurrentPhase = ScanProgress.Phase.Error; p.ErrorMessage = ex.Message; });
                throw;
            }
            finally
            {
                thread.Priority = oldPriority;
            }
        }

        private List<DuplicateGroup> FindGroups(HashCache cache, CancellationToken cancel)
        {
            // Stage 1: files by size
            Dictionary<long, List<FileEntry>> bySize = new Dictionary<long, List<FileEntry>>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string root in _options.Roots)
            {
                IFileSystemProvider provider = _providers.FirstOrDefault(p => p.CanHandle(root));
                if (provider == null) continue;
                foreach (FileEntry fe in provider.EnumerateFiles(root, _options))
                {
                    cancel.ThrowIfCancellationRequested();
                    if (!seen.Add(fe.FullPath)) continue;
                    List<FileEntry> sameSize;
                    if (!bySize.TryGetValue(fe.Size, out sameSize))
                        bySize[fe.Size] = sameSize = new List<FileEntry>();
                    sameSize.Add(fe);
                    Report(p => { p.FilesEnumerated++; p.CurrentFile = fe.FullPath; });
                }
            }

            // Stage 2: partial hash within each size; stage 3: full hash within each partial hash
            List<DuplicateGroup> groups = new List<DuplicateGroup>();
            foreach (List<FileEntry> sameSize in bySize.Values.Where(l => l.Count > 1))
            {
                List<FileEntry> partialHashed = new List<FileEntry>();
                foreach (FileEntry fe in sameSize)
                {
                    cancel.ThrowIfCancellationRequested();
                    Report(p => p.CurrentFile = fe.FullPath);
                    string cachedPartial, cachedFull;
                    if (cache.TryGetHashes(fe.FullPath, fe.Size, fe.LastModified, out cachedPartial, out cachedFull))
                    {
                        fe.PartialHash = cachedPartial;
                        if (!string.IsNullOrEmpty(cachedFull)) fe.FullHash = cachedFull;
                    }
                    else
                    {
                        fe.PartialHash = Hasher.ComputePartialHash(fe.FullPath, PartialHashBytes);
                        if (fe.PartialHash == null) continue;
                        cache.AddOrUpdate(fe.FullPath, fe.Size, fe.LastModified, fe.PartialHash, null);
                    }
                    partialHashed.Add(fe);
                    Report(p => p.FilesPartialHashed++);
                }

                foreach (IGrouping<string, FileEntry> samePartial in partialHashed.GroupBy(f => f.PartialHash).Where(g => g.Count() > 1))
                {
                    List<FileEntry> fullHashed = new List<FileEntry>();
                    foreach (FileEntry fe in samePartial)
                    {
                        Report(p => p.CurrentFile = fe.FullPath);
                        if (fe.FullHash == null)
                        {
                            fe.FullHash = Hasher.ComputeFullHash(fe.FullPath, cancel);
                            if (fe.FullHash == null) continue;
                            cache.AddOrUpdate(fe.FullPath, fe.Size, fe.LastModified, fe.PartialHash, fe.FullHash);
                        }
                        fullHashed.Add(fe);
                        Report(p => p.FilesFullHashed++);
                    }

                    foreach (IGrouping<string, FileEntry> sameFull in fullHashed.GroupBy(f => f.FullHash).Where(g => g.Count() > 1))
                    {
                        DuplicateGroup group = new DuplicateGroup { Hash = sameFull.Key, Files = sameFull.ToList() };
                        group.Files[0].IsCanonical = true;
                        groups.Add(group);
                        Report(p => { p.DuplicateGroups++; p.WastedBytes += group.WastedBytes; });
                    }
                }
            }
            return groups;
        }

        private void Report(Action<ScanProgress> change)
        {
            lock (_progress) change(_progress);
        }

        private static ThreadPriority ToThreadPriority(ScanIntensity intensity)
        {
            switch (intensity)
            {
                case ScanIntensity.Lowest:      return ThreadPriority.Lowest;
                case ScanIntensity.BelowNormal: return ThreadPriority.BelowNormal;
                case ScanIntensity.High:        return ThreadPriority.AboveNormal;
                case ScanIntensity.Extreme:     return ThreadPriority.Highest;
                default:                        return ThreadPriority.Normal;
            }
        }
    }
}
