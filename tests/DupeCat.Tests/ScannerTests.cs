using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DupeCat.Core;
using DupeCat.Filesystem;
using Xunit;

namespace DupeCat.Tests
{
    public class ScannerTests
    {
        private static List<DuplicateGroup> Scan(ScanOptions options, out ScanProgress progress)
        {
            // Joined as MainForm joins them.
            var scanner = new Scanner(options, new List<IFileSystemProvider> { new NativeProvider() });
            List<DuplicateGroup> groups = scanner.Run(CancellationToken.None);
            progress = scanner.Progress;
            return groups;
        }

        private static string[] Paths(DuplicateGroup group) => group.Files.Select(f => Path.GetFileName(f.FullPath)).OrderBy(n => n).ToArray();

        [Fact]
        public void ScanFindsEachSetOfIdenticalFilesOnce()
        {
            using (var dir = new TempFolder())
            {
                string big = new string('x', 100000);
                dir.Write("data/a/big1.bin", big);
                dir.Write("data/b/big2.bin", big);
                dir.Write("data/b/big3.bin", big);
                dir.Write("data/a/same1.txt", "same text");
                dir.Write("data/b/same2.txt", "same text");
                dir.Write("data/b/other.txt", "othr text");
                dir.Write("data/a/unique.txt", "only one of these");

                // The second root lies inside the first, so its files are reached twice.
                var options = new ScanOptions { Roots = { Path.Combine(dir.Path, "data"), Path.Combine(dir.Path, "data", "a") } };
                List<DuplicateGroup> groups = Scan(options, out ScanProgress progress);

                Assert.Equal(2, groups.Count);
                DuplicateGroup bigGroup = groups.Single(g => g.FileSize == 100000);
                DuplicateGroup textGroup = groups.Single(g => g.FileSize == 9);
                Assert.Equal(new[] { "big1.bin", "big2.bin", "big3.bin" }, Paths(bigGroup));
                Assert.Equal(new[] { "same1.txt", "same2.txt" }, Paths(textGroup));
                Assert.All(groups, g => Assert.Single(g.Files, f => f.IsCanonical));
                Assert.Equal(64, bigGroup.Hash.Length);

                Assert.Equal(ScanProgress.Phase.Complete, progress.CurrentPhase);
                Assert.Equal(7, progress.FilesEnumerated);
                Assert.Equal(2, progress.DuplicateGroups);
                Assert.Equal(200000 + 9, progress.WastedBytes);
            }
        }

        [Fact]
        public void CancelledScanEndsWithCancelledPhase()
        {
            using (var dir = new TempFolder())
            {
                dir.Write("data/a.txt", "same");
                dir.Write("data/b.txt", "same");
                var scanner = new Scanner(new ScanOptions { Roots = { dir.Path } }, new List<IFileSystemProvider> { new NativeProvider() });

                Assert.ThrowsAny<OperationCanceledException>(() => scanner.Run(new CancellationToken(true)));
                Assert.Equal(ScanProgress.Phase.Cancelled, scanner.Progress.CurrentPhase);
            }
        }

        [Fact]
        public void ProviderErrorEndsWithErrorPhaseAndIsThrownOn()
        {
            using (var dir = new TempFolder())
            {
                var scanner = new Scanner(new ScanOptions { Roots = { dir.Path } }, new List<IFileSystemProvider> { new FailingProvider() });

                var ex = Assert.Throws<IOException>(() => scanner.Run(CancellationToken.None));
                Assert.Equal(ScanProgress.Phase.Error, scanner.Progress.CurrentPhase);
                Assert.Equal(ex.Message, scanner.Progress.ErrorMessage);
                Assert.Equal("Error: device gone", scanner.Progress.StatusText);
            }
        }

        [Fact]
        public void HiddenFileIsLeftOutOnlyWhenAsked()
        {
            using (var dir = new TempFolder())
            {
                dir.Write("data/visible.txt", "same");
                // Mono reports dot files as hidden.
                dir.Write("data/.copy.txt", "same");
                string root = Path.Combine(dir.Path, "data");

                Assert.Single(Scan(new ScanOptions { Roots = { root } }, out _));
                Assert.Empty(Scan(new ScanOptions { Roots = { root }, SkipHidden = true }, out _));
            }
        }

        [Fact]
        public void SecondScanTakesUnchangedFilesHashesFromTheCache()
        {
            using (var dir = new TempFolder())
            {
                string a = dir.Write("data/a.txt", "same");
                dir.Write("data/b.txt", "same");
                // A whole second, which the file system keeps exactly.
                var stamp = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(a, stamp);
                var options = new ScanOptions { Roots = { Path.Combine(dir.Path, "data") } };
                Assert.Single(Scan(options, out _));

                // Same size and time stamp: only the cache says this file still matches.
                File.WriteAllText(a, "diff");
                File.SetLastWriteTimeUtc(a, stamp);

                Assert.Single(Scan(options, out _));
            }
        }

        private class FailingProvider : IFileSystemProvider
        {
            public string ProviderName => "Failing";
            public bool CanHandle(string root) => true;
            public IEnumerable<FileEntry> EnumerateFiles(string root, ScanOptions options) => throw new IOException("device gone");
        }
    }
}
