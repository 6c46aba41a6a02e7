using System;
using System.IO;
using DupeCat.Core;
using Xunit;

namespace DupeCat.Tests
{
    public class HashCacheTests
    {
        [Fact]
        public void HashesSurviveARestartAndACutOffLineIsDropped()
        {
            using (var dir = new TempFolder())
            {
                var stamp = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
                using (var cache = new HashCache())
                {
                    cache.AddOrUpdate("/x/a", 5, stamp, "p1", "");
                    cache.AddOrUpdate("/x/a", 5, stamp, "p1", "f1");
                }
                // A write cut off before its end marker.
                File.AppendAllText(Path.Combine(dir.Path, "DupeCat.cache"), "/x/b|5|" + stamp.Ticks + "|p2|f2");

                using (var cache = new HashCache())
                {
                    Assert.True(cache.TryGetHashes("/x/a", 5, stamp, out string partial, out string full));
                    Assert.Equal("p1", partial);
                    Assert.Equal("f1", full);
                    Assert.False(cache.TryGetHashes("/x/b", 5, stamp, out _, out _));
                    Assert.False(cache.TryGetHashes("/x/a", 5, stamp.AddSeconds(1), out _, out _));
                }
            }
        }
    }
}
