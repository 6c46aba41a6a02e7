using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DupeCat.Catalogue;
using DupeCat.Core;
using Xunit;

namespace DupeCat.Tests
{
    public class CatalogueTests
    {
        private static List<DuplicateGroup> Groups()
        {
            var group = new DuplicateGroup { Hash = "abcdef0123456789abcdef" };
            group.Files.Add(new FileEntry { FullPath = "/data/a \"x\",1.txt", Size = 10, IsCanonical = true, ProviderName = "Native OS" });
            group.Files.Add(new FileEntry { FullPath = "/data/b<1>.txt", Size = 10 });
            return new List<DuplicateGroup> { group };
        }

        [Fact]
        public void SavedCatalogueLoadsBackWithGroupsAndScanOptions()
        {
            using (var dir = new TempFolder())
            {
                string path = CatalogueStore.DefaultCataloguePath();
                var options = new ScanOptions { Roots = { "/data" }, SkipHidden = true, Intensity = ScanIntensity.Extreme };

                CatalogueStore.Save(path, Groups(), options);
                List<DuplicateGroup> loaded = CatalogueStore.Load(path, out ScanOptions loadedOptions);

                Assert.Equal(Path.Combine(dir.Path, "DupeCat.dupecat.gz"), path);
                DuplicateGroup group = Assert.Single(loaded);
                Assert.Equal("abcdef0123456789abcdef", group.Hash);
                Assert.Equal(new[] { "/data/a \"x\",1.txt", "/data/b<1>.txt" }, group.Files.Select(f => f.FullPath));
                Assert.True(group.Files[0].IsCanonical);
                Assert.Equal(10, group.WastedBytes);
                Assert.Equal(new[] { "/data" }, loadedOptions.Roots);
                Assert.True(loadedOptions.SkipHidden);
                Assert.Equal(ScanIntensity.Extreme, loadedOptions.Intensity);

                CatalogueStore.Purge(path);
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void CatalogueOfANewerVersionIsRefused()
        {
            using (var dir = new TempFolder())
            {
                string path = Path.Combine(dir.Path, "new.dupecat.gz");
                using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
                {
                    byte[] json = Encoding.UTF8.GetBytes("{\"Version\":2,\"Groups\":[]}");
                    gzip.Write(json, 0, json.Length);
                }

                var ex = Assert.Throws<InvalidDataException>(() => CatalogueStore.Load(path, out _));
                Assert.Contains("version 2", ex.Message);
            }
        }

        [Fact]
        public void CsvHasOneQuotedRowPerFile()
        {
            using (var dir = new TempFolder())
            {
                string path = Path.Combine(dir.Path, "r.csv");
                ExportHelper.ExportCsv(path, Groups());

                Assert.Equal(new[]
                {
                    "GroupHash,FileCount,FileSize,WastedBytes,FilePath,IsCanonical",
                    "\"abcdef0123456789abcdef\",2,10,10,\"/data/a \"\"x\"\",1.txt\",1",
                    "\"abcdef0123456789abcdef\",2,10,10,\"/data/b<1>.txt\",0",
                }, File.ReadAllLines(path));
            }
        }

        [Fact]
        public void HtmlReportListsGroupsWithEscapedPaths()
        {
            using (var dir = new TempFolder())
            {
                string path = Path.Combine(dir.Path, "r.html");
                ExportHelper.ExportHtml(path, Groups());
                string html = File.ReadAllText(path);

                Assert.Contains("<b>1</b>", html);
                Assert.Contains("2 files &bull; 10 B each", html);
                Assert.Contains("<td class=\"canon\">★&nbsp;/data/a &quot;x&quot;,1.txt</td>", html);
                Assert.Contains("<td class=\"dup\">◦&nbsp;/data/b&lt;1&gt;.txt</td>", html);
                Assert.Contains("abcdef0123456789…", html);
            }
        }
    }
}
