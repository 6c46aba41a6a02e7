/*
 * Lets the user choose how duplicate groups are resolved, preview the resulting operations and
 * then carry them out, all through JoinEngine.Execute. BuildLayout builds the form in code. The
 * three radio buttons decide the mode through CurrentMode, and the destination row is shown only
 * for the move-and-hardlink mode. A dry run calls the engine with dryRun set, fills the list and
 * enables Execute only when it got operations back. Execute reads the mode and destination again,
 * asks for confirmation, runs the engine for real and replaces the list with per-operation
 * results. Afterwards the caller reads WasExecuted, SelectedMode and DestinationFolder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DupeCat.Core;

namespace DupeCat.Forms
{
    public class JoinOptionsForm : Form
    {
        private RadioButton _rbSafe;
        private RadioButton _rbNuclear;
        private RadioButton _rbHardlink;
        private Label       _lblDest;
        private TextBox     _txtDest;
        private Button      _btnBrowseDest;
        private Button      _btnDryRun;
        private Button      _btnExecute;
        private Button      _btnCancel;
        private ListView    _lvOps;
        private Label       _lblStatus;

        /// <summary>
        /// Groups passed to every engine call; never null after construction, because a null
        /// argument is replaced with an empty list.
        /// </summary>
        private readonly List<DuplicateGroup> _groups;
        /// <summary>
        /// These three properties are set only at the end of a real run in OnExecute;
        /// DestinationFolder stays null unless the hardlink mode was chosen.
        /// </summary>
        public JoinMode SelectedMode { get; private set; }
        public string DestinationFolder { get; private set; }
        public bool WasExecuted { get; private set; }

        public JoinOptionsForm(List<DuplicateGroup> groups)
        {
            _groups   = groups ?? new List<DuplicateGroup>();
            Text      = "Join / Merge Duplicates";
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(680, 520);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(680, 560);
            Font       = new Font("Segoe UI", 9f);

            BuildLayout();
        }

        private void BuildLayout()
        {
            // m is the margin and y a running vertical offset. With m = 12 the summary sits at 12,
            // the mode group at 40, the destination row at 152 and the list at 184, which gives
            // the list 560 - 184 - 80 = 296 pixels of height at the initial size.
            int m = 12;
            int y = m;

            // Summary
            long totalWasted = 0;
            // Totals add up each group's WastedBytes and file count; with no groups both are zero
            // and the summary reports 0 groups.
            foreach (var g in _groups) totalWasted += g.WastedBytes;
            int totalFiles = 0;
            foreach (var g in _groups) totalFiles += g.Files.Count;

            var lblSummary = new Label
            {
                Text = string.Format("Processing {0} groups containing {1} files ({2} recoverable space)",
                    _groups.Count, totalFiles, FileEntry.FormatSize(totalWasted)),
                Location = new Point(m, y),
                AutoSize = true,
                Font     = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.DarkRed
            };
            Controls.Add(lblSummary);
            y += 28;

            // --- Mode selection ---
            var grp = new GroupBox
            {
                Text     = "Action for each duplicate (all except the ★ canonical)",
                Location = new Point(m, y),
                Size     = new Size(ClientSize.Width - m * 2, 100)
            };

            _rbSafe = new RadioButton
            {
                Text = "Safe — Send to Recycle Bin (RECOVERABLE)",
                Location = new Point(10, 22), AutoSize = true, Checked = true,
                ForeColor = Color.DarkGreen
            };
            _rbNuclear = new RadioButton
            {
                Text = "Nuclear — PERMANENTLY DELETE (IRREVERSIBLE)",
                Location = new Point(10, 50), AutoSize = true,
                ForeColor = Color.DarkRed
            };
            _rbHardlink = new RadioButton
            {
                Text = "Move + NTFS Hardlink — Move canonical to destination; replace dupes with hard links",
                Location = new Point(10, 78), AutoSize = true,
                ForeColor = Color.DarkBlue
            };
            // Switching radio buttons raises CheckedChanged on both the button losing the check
            // and the button gaining it. Every pair of these three buttons includes Safe or
            // Hardlink, so UpdateDestVisibility runs on every change even though Nuclear has no
            // handler for it.
            _rbNuclear.CheckedChanged += (s, e) => ShowNuclearWarning();
            _rbHardlink.CheckedChanged += (s, e) => UpdateDestVisibility();
            _rbSafe.CheckedChanged  += (s, e) => UpdateDestVisibility();

            grp.Controls.AddRange(new Control[] { _rbSafe, _rbNuclear, _rbHardlink });
            Controls.Add(grp);
            y += grp.Height + m;

            _lblDest = new Label { Text = "Destination folder:", Location = new Point(m, y + 3), AutoSize = true };
            _txtDest = new TextBox { Location = new Point(150, y), Size = new Size(ClientSize.Width - 270, 24) };
            _btnBrowseDest = new Button
            {
                Text     = "Browse…",
                Location = new Point(ClientSize.Width - 112, y),
                Size     = new Size(88, 24)
            };
            _btnBrowseDest.Click += (s, e) =>
            {
                using (var fb = new FolderBrowserDialog { Description = "Select destination folder for canonical files" })
                {
                    if (fb.ShowDialog() == DialogResult.OK)
                        _txtDest.Text = fb.SelectedPath;
                }
            };
            Controls.AddRange(new Control[] { _lblDest, _txtDest, _btnBrowseDest });
            y += 32;
            // Called once here because Safe is checked in its initializer, before any handler is
            // attached; otherwise the destination row would start out visible.
            UpdateDestVisibility();

            // Dry-run list
            _lvOps = new ListView
            {
                Location = new Point(m, y),
                Size     = new Size(ClientSize.Width - m * 2, ClientSize.Height - y - 80),
                View     = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Font = new Font("Consolas", 8f)
            };
            _lvOps.Columns.Add("Operation", 90);
            _lvOps.Columns.Add("Source Path", 380);
            _lvOps.Columns.Add("Dest / Notes", 180);
            Controls.Add(_lvOps);

            // Status + buttons
            y = ClientSize.Height - 60;
            _lblStatus = new Label
            {
                Location = new Point(m, y + 5),
                AutoSize = true,
                Text     = "Click 'Dry Run' to preview operations."
            };
            Controls.Add(_lblStatus);

            _btnDryRun   = new Button { Text = "Dry Run Preview", Location = new Point(ClientSize.Width - 330, y - 2), Size = new Size(120, 30) };
            _btnExecute  = new Button { Text = "▶  Execute",      Location = new Point(ClientSize.Width - 204, y - 2), Size = new Size(100, 30), Enabled = false, ForeColor = Color.DarkRed };
            _btnCancel   = new Button { Text = "Close",           Location = new Point(ClientSize.Width - 98, y - 2),  Size = new Size(84, 30), DialogResult = DialogResult.Cancel };

            _btnDryRun.Click += OnDryRun;
            _btnExecute.Click += OnExecute;

            Controls.AddRange(new Control[] { _btnDryRun, _btnExecute, _btnCancel });
            CancelButton = _btnCancel;
            // Controls use absolute positions, so on resize the list is resized to keep an
            // 80-pixel band below it, and the status label and buttons move to sit 60 pixels above
            // the bottom edge, using the same offsets as the initial layout.
            Resize += (s, e) =>
            {
                _lvOps.Width      = ClientSize.Width - m * 2;
                _lvOps.Height     = ClientSize.Height - _lvOps.Top - 80;
                int btnY = ClientSize.Height - 60;
                _lblStatus.Top    = btnY + 5;
                _btnDryRun.Top    = _btnExecute.Top = _btnCancel.Top = btnY - 2;
                _btnDryRun.Left   = ClientSize.Width - 330;
                _btnExecute.Left  = ClientSize.Width - 204;
                _btnCancel.Left   = ClientSize.Width - 98;
                _txtDest.Width    = ClientSize.Width - 270;
                _btnBrowseDest.Left = ClientSize.Width - 112;
            };
        }

        private void UpdateDestVisibility()
        {
            bool show = _rbHardlink.Checked;
            _lblDest.Visible = _txtDest.Visible = _btnBrowseDest.Visible = show;
        }

        private void ShowNuclearWarning()
        {
            // This guard matters: reverting to Safe below unchecks Nuclear and raises this handler
            // again, which must not prompt a second time.
            if (!_rbNuclear.Checked) return;
            var r = MessageBox.Show(
                "NUCLEAR MODE — files will be permanently deleted.\n\n" +
                "This operation CANNOT be undone. No Recycle Bin, no recovery.\n\n" +
                "Are you sure you want to use Nuclear mode?",
                "⚠ Nuclear Delete Warning",
                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (r != DialogResult.Yes)
                _rbSafe.Checked = true;
        }

        /// <summary>
        /// Nuclear is checked first, then Hardlink; Safe is the fallback, so a state with no button
        /// checked still maps to the recycle-bin mode.
        /// </summary>
        private JoinMode CurrentMode()
        {
            if (_rbNuclear.Checked)   return JoinMode.Nuclear;
            if (_rbHardlink.Checked)  return JoinMode.MoveAndHardlink;
            return JoinMode.SafeRecycleBin;
        }

        private void OnDryRun(object sender, EventArgs e)
        {
            // A destination is passed only in hardlink mode and must be non-empty there; the other
            // modes send null to the engine.
            string dest = _rbHardlink.Checked ? _txtDest.Text : null;
            if (_rbHardlink.Checked && string.IsNullOrEmpty(dest))
            {
                MessageBox.Show("Please choose a destination folder for Move+Hardlink mode.",
                    "Missing Destination", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _lvOps.Items.Clear();
            // The engine is called with dryRun set. Each returned operation is listed with its
            // tag, its source, and its destination or "-" when there is none.
            var ops = JoinEngine.Execute(_groups, CurrentMode(), dest, dryRun: true);
            foreach (var op in ops)
            {
                var item = new ListViewItem(op.OperationTag);
                item.SubItems.Add(op.SourcePath);
                item.SubItems.Add(op.DestPath ?? "-");
                // Colour follows the tag: DELETE dark red, RECYCLE orange, MOVE blue, and any
                // other tag green.
                item.ForeColor = op.OperationTag == "DELETE"   ? Color.DarkRed :
                                 op.OperationTag == "RECYCLE"  ? Color.DarkOrange :
                                 op.OperationTag == "MOVE"     ? Color.DarkBlue :
                                 Color.DarkGreen;
                _lvOps.Items.Add(item);
            }

            _lblStatus.Text   = string.Format("Preview: {0} operations planned.", ops.Count);
            // Execute stays disabled until a preview has returned at least one operation.
            _btnExecute.Enabled = ops.Count > 0;
        }

        private void OnExecute(object sender, EventArgs e)
        {
            // Mode and destination are read and checked again here rather than taken from the
            // preview, so changes made after the dry run apply.
            string dest = _rbHardlink.Checked ? _txtDest.Text : null;
            var mode    = CurrentMode();
            if (_rbHardlink.Checked && string.IsNullOrEmpty(dest))
            {
                MessageBox.Show("Please choose a destination folder for Move+Hardlink mode.",
                    "Missing Destination", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The count in the prompt is the number of rows currently in the list, and the warning
            // text and icon change when the mode is Nuclear.
            var confirm = MessageBox.Show(
                string.Format("Execute {0} operations in {1} mode?\n\n{2}",
                    _lvOps.Items.Count, mode,
                    mode == JoinMode.Nuclear ? "WARNING: THIS IS PERMANENT AND IRREVERSIBLE!" : "Duplicates will be sent to the Recycle Bin."),
                "Confirm Execute", MessageBoxButtons.YesNo,
                mode == JoinMode.Nuclear ? MessageBoxIcon.Warning : MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;

            // Both buttons are disabled before the run. Dry Run is never enabled again and Execute
            // is re-enabled only by a dry run, so the form allows one real execution, after which
            // only Close stays active.
            _btnExecute.Enabled = _btnDryRun.Enabled = false;
            _lblStatus.Text     = "Executing…";

            // The progress callback writes each engine message straight into the status label.
            var ops = JoinEngine.Execute(_groups, mode, dest, dryRun: false,
                progress: msg => _lblStatus.Text = msg);

            int ok = 0, fail = 0;
            // Each returned operation counts once, as a success or a failure, by its Success flag;
            // for example, 10 operations with 2 failures report 8 succeeded and 2 failed.
            foreach (var op in ops) { if (op.Success) ok++; else fail++; }

            _lvOps.Items.Clear();
            foreach (var op in ops)
            {
                // Results replace the preview. A check or a cross prefixes the tag, and the last
                // column shows the destination, "OK" when there is none, or the error message on
                // failure.
                var item = new ListViewItem(op.Success ? "✓ " + op.OperationTag : "✗ " + op.OperationTag);
                item.SubItems.Add(op.SourcePath);
                item.SubItems.Add(op.Success ? op.DestPath ?? "OK" : "FAILED: " + op.ErrorMessage);
                item.ForeColor = op.Success ? Color.DarkGreen : Color.Red;
                _lvOps.Items.Add(item);
            }

            _lblStatus.Text = string.Format("Done — {0} succeeded, {1} failed.", ok, fail);
            // The results are recorded after any real run, whatever the failure count.
            WasExecuted     = true;
            SelectedMode    = mode;
            DestinationFolder = dest;

            _btnExecute.Enabled = false;
            _btnCancel.Text     = "Close";
        }
    }
}
