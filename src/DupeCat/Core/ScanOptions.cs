using System.Collections.Generic;

namespace DupeCat.Core
{
    /// <summary>
    /// What a scan covers and how hard it runs; saved in the catalogue with the results.
    /// </summary>
    public class ScanOptions
    {
        public List<string> Roots { get; set; } = new List<string>();
        public bool SkipHidden { get; set; }
        public bool SkipSystem { get; set; }
        public bool FollowReparsePoints { get; set; }

        /// <summary>Starts at Normal, since the zero value matches no member.</summary>
        public ScanIntensity Intensity { get; set; } = ScanIntensity.Normal;
    }
}
