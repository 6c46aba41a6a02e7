using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DupeCat.Core;
using Xunit;

namespace DupeCat.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void CpuStripeNamesThisMachinesInstructionSets()
        {
            string flags = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("flags")) ?? "";
            string[] words = flags.Split(' ', '\t');

            using (var form = new MainForm())
            {
                string stripe = form.Controls.OfType<ToolStrip>()
                    .SelectMany(s => s.Items.Cast<ToolStripItem>())
                    .Select(i => i.Text)
                    .Single(t => t.StartsWith("Supported Instructions:"));

                Assert.Equal(words.Contains("sse2"), stripe.Contains("SSE2"));
                Assert.Equal(words.Contains("avx2"), stripe.Contains("AVX2"));
                Assert.Equal(words.Contains("sse4_2"), stripe.Contains("SSE4.2"));
            }
        }

        [Fact]
        public void ScanResultsAreShownWhenTheProgressWindowClosesBeforeTheScanEnds()
        {
            using (var dir = new TempFolder())
            using (var form = new MainForm())
            {
                // Large enough that hashing them outlasts the progress window.
                foreach (string name in new[] { "a.bin", "b.bin" })
                    using (FileStream file = File.Create(Path.Combine(dir.Path, name))) file.SetLength(200 << 20);
                var options = (ScanOptions)Field(form, "_scanOptions");
                options.Roots.Clear();
                options.Roots.Add(dir.Path);

                typeof(MainForm).GetMethod("StartScan", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                form.OwnedForms.Single().Close();
                var groups = (ListView)Field(form, "_lvGroups");
                for (var wait = Stopwatch.StartNew(); groups.Items.Count == 0 && wait.Elapsed.TotalSeconds < 60; Thread.Sleep(20))
                    Application.DoEvents();

                Assert.Single(groups.Items.Cast<ListViewItem>());
            }
        }

        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }
}
