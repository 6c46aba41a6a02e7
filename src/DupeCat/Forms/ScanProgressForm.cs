using System;
using System.Drawing;
using System.Windows.Forms;
using DupeCat.Core;

namespace DupeCat.Forms
{
    /// <summary>
    /// Modeless window that follows a running scan and closes itself once the scan has ended;
    /// the owner takes the result once the scan task has ended.
    /// </summary>
    public class ScanProgressForm : Form
    {
        private readonly Scanner     _scanner;
        private readonly Label       _lblStatus;
        private readonly Label       _lblFile;
        private readonly ProgressBar _bar;
        private readonly Timer       _timer;

        public ScanProgressForm(Scanner scanner)
        {
            _scanner        = scanner;
            Text            = "Scanning…";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // No close box: a scan ends through Stop Scan, and this window then closes itself.
            ControlBox      = false;
            StartPosition   = FormStartPosition.CenterParent;
            ShowInTaskbar   = false;
            ClientSize      = new Size(520, 104);
            Font            = new Font("Segoe UI", 9f);

            _lblStatus = new Label { Location = new Point(12, 12), Size = new Size(496, 20) };
            _lblFile   = new Label { Location = new Point(12, 36), Size = new Size(496, 20), AutoEllipsis = true, ForeColor = Color.DimGray };
            // ScanProgress.ProgressPercent is always -1 (no finite total), so the bar is indeterminate.
            _bar       = new ProgressBar { Location = new Point(12, 66), Size = new Size(496, 22), Style = ProgressBarStyle.Marquee };
            Controls.AddRange(new Control[] { _lblStatus, _lblFile, _bar });

            _timer = new Timer { Interval = 200 };
            _timer.Tick += OnTick;
            _timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            ScanProgress progress = _scanner.Progress;
            _lblStatus.Text = progress.StatusText;
            _lblFile.Text   = progress.CurrentFile ?? "";
            if (progress.CurrentPhase != ScanProgress.Phase.Scanning)
            {
                _timer.Stop();
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
