using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DupeCat.Core;

namespace DupeCat.Forms
{
    /// <summary>
    /// Modal dialog that edits the scan roots, filters and intensity. OK exposes a new
    /// ScanOptions through Result; Cancel leaves Result null and the given options untouched.
    /// </summary>
    public class ScanOptionsForm : Form
    {
        private ListBox  _lbRoots;
        private TextBox  _txtPath;
        private CheckBox _chkHidden;
        private CheckBox _chkSystem;
        private CheckBox _chkReparse;
        private ComboBox _cbIntensity;

        public ScanOptions Result { get; private set; }

        public ScanOptionsForm(ScanOptions options)
        {
            Text            = "Scan Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            StartPosition   = FormStartPosition.CenterParent;
            ClientSize      = new Size(560, 400);
            Font            = new Font("Segoe UI", 9f);

            BuildLayout(options ?? new ScanOptions());
        }

        private void BuildLayout(ScanOptions options)
        {
            int m = 12;
            int y = m;

            Controls.Add(new Label { Text = "Scan roots (folders, drives, disk image files or \\\\.\\ device paths):", Location = new Point(m, y), AutoSize = true });
            y += 22;

            _lbRoots = new ListBox { Location = new Point(m, y), Size = new Size(ClientSize.Width - 140, 150), HorizontalScrollbar = true };
            _lbRoots.Items.AddRange(options.Roots.ToArray());
            var btnAddFolder = new Button { Text = "Add Folder…", Location = new Point(ClientSize.Width - 118, y), Size = new Size(106, 28) };
            var btnRemove    = new Button { Text = "Remove",      Location = new Point(ClientSize.Width - 118, y + 34), Size = new Size(106, 28) };
            btnAddFolder.Click += (s, e) =>
            {
                using (var fb = new FolderBrowserDialog { Description = "Select a folder to scan" })
                {
                    if (fb.ShowDialog(this) == DialogResult.OK)
                        AddRoot(fb.SelectedPath);
                }
            };
            btnRemove.Click += (s, e) =>
            {
                if (_lbRoots.SelectedIndex >= 0)
                    _lbRoots.Items.RemoveAt(_lbRoots.SelectedIndex);
            };
            Controls.AddRange(new Control[] { _lbRoots, btnAddFolder, btnRemove });
            y += 158;

            // Typed paths reach what a folder browser cannot: disk image files and raw devices.
            _txtPath = new TextBox { Location = new Point(m, y), Size = new Size(ClientSize.Width - 140, 24) };
            var btnAddPath = new Button { Text = "Add Path", Location = new Point(ClientSize.Width - 118, y - 2), Size = new Size(106, 28) };
            btnAddPath.Click += (s, e) =>
            {
                AddRoot(_txtPath.Text.Trim());
                _txtPath.Clear();
            };
            Controls.AddRange(new Control[] { _txtPath, btnAddPath });
            y += 36;

            _chkHidden  = new CheckBox { Text = "Skip hidden files", Location = new Point(m, y), AutoSize = true, Checked = options.SkipHidden };
            _chkSystem  = new CheckBox { Text = "Skip system files", Location = new Point(m, y + 24), AutoSize = true, Checked = options.SkipSystem };
            _chkReparse = new CheckBox { Text = "Follow reparse points (junctions and symbolic links)", Location = new Point(m, y + 48), AutoSize = true, Checked = options.FollowReparsePoints };
            Controls.AddRange(new Control[] { _chkHidden, _chkSystem, _chkReparse });
            y += 80;

            Controls.Add(new Label { Text = "Scan intensity:", Location = new Point(m, y + 3), AutoSize = true });
            _cbIntensity = new ComboBox { Location = new Point(120, y), Size = new Size(160, 24), DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (ScanIntensity intensity in Enum.GetValues(typeof(ScanIntensity)))
                _cbIntensity.Items.Add(intensity);
            _cbIntensity.SelectedItem = options.Intensity;
            Controls.Add(_cbIntensity);

            var btnOK     = new Button { Text = "OK",     Location = new Point(ClientSize.Width - 196, ClientSize.Height - 42), Size = new Size(88, 30), DialogResult = DialogResult.OK };
            var btnCancel = new Button { Text = "Cancel", Location = new Point(ClientSize.Width - 100, ClientSize.Height - 42), Size = new Size(88, 30), DialogResult = DialogResult.Cancel };
            btnOK.Click += (s, e) =>
            {
                var roots = new List<string>();
                foreach (object item in _lbRoots.Items) roots.Add((string)item);
                Result = new ScanOptions
                {
                    Roots               = roots,
                    SkipHidden          = _chkHidden.Checked,
                    SkipSystem          = _chkSystem.Checked,
                    FollowReparsePoints = _chkReparse.Checked,
                    Intensity           = _cbIntensity.SelectedItem is ScanIntensity i ? i : ScanIntensity.Normal
                };
            };
            Controls.AddRange(new Control[] { btnOK, btnCancel });
            CancelButton = btnCancel;
        }

        private void AddRoot(string path)
        {
            if (!string.IsNullOrEmpty(path))
                _lbRoots.Items.Add(path);
        }
    }
}
