using System.IO;
using System.Linq;
using System.Windows.Forms;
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
    }
}
