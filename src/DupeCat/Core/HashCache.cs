/*
 * Keeps an in-memory map from path to size, modification ticks, partial hash and full hash. The
 * map is loaded from a pipe-delimited cache file in the current directory and extended by
 * appending one line per update. The constructor loads and rewrites that file before it starts a
 * background writer thread, so the append stream opens only after compaction has replaced the
 * file. AddOrUpdate changes the map under a reader-writer lock and hands the same entry to a queue
 * that the writer thread drains to disk, while TryGetHashes reads the map under the read lock.
 * Dispose stops the writer once the queue empties, waiting at most two seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DupeCat.Core
{
    /// <summary>
    /// Thread-safe, persistent hash cache with append-only WAL for crash consistency.
    /// </summary>
    public class HashCache : IDisposable
    {
        /// <summary>
        /// One cached record; each line of the cache file holds these five fields in this order,
        /// followed by the EOR marker.
        /// </summary>
        private class CacheEntry
        {
            public string Path;
            public long Size;
            public long Ticks;
            public string PartialHash;
            public string FullHash;
        }

        private readonly Dictionary<string, CacheEntry> _cache;
        private readonly ReaderWriterLockSlim _dictLock = new ReaderWriterLockSlim();
        private readonly string _cachePath;
        private readonly Thread _writerThread;
        private readonly Queue<CacheEntry> _writeQueue;
        private readonly object _queueLock = new object();
        private bool _isDisposed;

        public HashCache()
        {
            // Lookups ignore case, so paths that differ only in letter case share one entry, both
            // in memory and after compaction rewrites the file.
            _cache = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);
            _cachePath = Path.Combine(Environment.CurrentDirectory, "DupeCat.cache");
            _writeQueue = new Queue<CacheEntry>();

            LoadAndCompact();

            _writerThread = new Thread(WriterLoop)
            {
                IsBackground = true,
                Name = "DatabaseWriterThread"
            };
            _writerThread.Start();
        }

        private void LoadAndCompact()
        {
            string bakPath = _cachePath + ".bak";
            // With no cache file, a leftover .bak copy is restored first; with neither file
            // present, the map stays empty and no file is written here.
            if (!File.Exists(_cachePath))
            {
                if (File.Exists(bakPath))
                {
                    try
                    {
                        File.Copy(bakPath, _cachePath);
                    }
                    catch { }
                }
                else
                {
                    return;
                }
            }

            try
            {
                // 1. Read valid fully-terminated records
                using (var reader = new StreamReader(new FileStream(_cachePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Split(new[] { '|' });
                        // Only lines with exactly six fields ending in EOR are kept, which drops a
                        // line cut short mid-write; a path containing a pipe also yields more than
                        // six fields and is skipped.
                        if (parts.Length == 6 && parts[5] == "EOR")
                        {
                            // A non-numeric size or ticks field throws, and the outer catch
                            // absorbs it, ending the load there with the entries read so far and
                            // skipping compaction.
                            var entry = new CacheEntry
                            {
                                Path = parts[0],
                                Size = long.Parse(parts[1]),
                                Ticks = long.Parse(parts[2]),
                                PartialHash = parts[3],
                                FullHash = parts[4]
                            };
                            // A later line for the same path replaces an earlier one, so the
                            // newest appended record wins and compaction writes one line per path.
                            _cache[parts[0]] = entry;
                        }
                    }
                }

                // 2. Compact into temp file
                string tempPath = _cachePath + ".tmp";
                using (var writer = new StreamWriter(new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    foreach (var kvp in _cache)
                    {
                        writer.WriteLine($"{kvp.Key}|{kvp.Value.Size}|{kvp.Value.Ticks}|{kvp.Value.PartialHash}|{kvp.Value.FullHash}|EOR");
                    }
                }

                // 3. Atomic swap and backup
                if (File.Exists(_cachePath))
                {
                    // The pre-compaction file is kept as .bak before being deleted and replaced by
                    // the temp file, so the restore step above has a copy if the swap stops
                    // midway.
                    File.Copy(_cachePath, bakPath, true);
                }
                File.Delete(_cachePath);
                File.Move(tempPath, _cachePath);
            }
            catch { }
        }

        private void WriterLoop()
        {
            StreamWriter writer = null;
            try
            {
                // If opening the append stream fails, writer stays null and queued entries are
                // still dequeued but never written.
                writer = new StreamWriter(new FileStream(_cachePath, FileMode.Append, FileAccess.Write, FileShare.Read));
                // Each record reaches the file as soon as it is written, so a crash can cut off at
                // most the line in progress, which the EOR check drops on the next load.
                writer.AutoFlush = true;
            }
            catch { }

            while (true)
            {
                CacheEntry entryToWrite = null;

                lock (_queueLock)
                {
                    // The loop rechecks after every wake-up, since a pulse may come from disposal
                    // rather than a new entry.
                    while (_writeQueue.Count == 0 && !_isDisposed)
                    {
                        Monitor.Wait(_queueLock);
                    }

                    // Disposal ends the loop only once the queue is empty, so entries enqueued
                    // before Dispose are still written unless the join below times out first.
                    if (_isDisposed && _writeQueue.Count == 0)
                        break;

                    entryToWrite = _writeQueue.Dequeue();
                }

                if (writer != null && entryToWrite != null)
                {
                    try
                    {
                        writer.WriteLine($"{entryToWrite.Path}|{entryToWrite.Size}|{entryToWrite.Ticks}|{entryToWrite.PartialHash}|{entryToWrite.FullHash}|EOR");
                    }
                    catch { }
                }
            }

            writer?.Dispose();
        }

        public bool TryGetHashes(string path, long size, DateTime lastModified, out string partialHash, out string fullHash)
        {
            partialHash = null;
            fullHash = null;

            _dictLock.EnterReadLock();
            try
            {
                if (_cache.TryGetValue(path, out var entry))
                {
                    // A hit needs both size and exact modification ticks to match; for example, an
                    // entry stored with size 4096 misses when asked for 4097, and the outs stay
                    // null.
                    if (entry.Size == size && entry.Ticks == lastModified.Ticks)
                    {
                        partialHash = entry.PartialHash;
                        fullHash = entry.FullHash;
                        return true;
                    }
                }
            }
            finally
            {
                _dictLock.ExitReadLock();
            }

            return false;
        }

        public void AddOrUpdate(string path, long size, DateTime lastModified, string partialHash, string fullHash)
        {
            var entry = new CacheEntry
            {
                Path = path,
                Size = size,
                Ticks = lastModified.Ticks,
                PartialHash = partialHash,
                FullHash = fullHash
            };

            // The map is updated and its lock released before the queue lock is taken, so the two
            // locks are never held together.
            _dictLock.EnterWriteLock();
            try
            {
                _cache[path] = entry;
            }
            finally
            {
                _dictLock.ExitWriteLock();
            }

            lock (_queueLock)
            {
                _writeQueue.Enqueue(entry);
                // Wakes the writer thread if it is waiting on an empty queue.
                Monitor.Pulse(_queueLock);
            }
        }

        public void Dispose()
        {
            lock (_queueLock)
            {
                // The flag is set under the queue lock so the writer cannot miss it between
                // checking the queue and waiting.
                _isDisposed = true;
                Monitor.PulseAll(_queueLock);
            }
            // Waits up to two seconds for queued entries to be written; the method then continues
            // and disposes the dictionary lock whether or not the writer has finished.
            _writerThread.Join(2000);
            _dictLock.Dispose();
        }
    }
}
