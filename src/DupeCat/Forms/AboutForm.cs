/*
 * Builds a fixed-size modal about box in code. It has a title, a subtitle, version and runtime
 * labels, a read-only description box and an OK button, each placed at an absolute pixel position
 * in a 440 by 330 client area. The version line comes from the executing assembly's metadata and
 * the runtime line from Environment.Version, so both show values from the running process. The OK
 * button carries DialogResult.OK and is also the AcceptButton, so pressing Enter or clicking it
 * closes the dialog when it is shown with ShowDialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DupeCat.Forms
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text            = "About DupeCat";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            StartPosition   = FormStartPosition.CenterParent;
            // ClientSize is set before the controls are built because the OK button's position is
            // computed from it: 440 - 100 = 340 and 330 - 42 = 288.
            ClientSize      = new Size(440, 330);
            Font            = new Font("Segoe UI", 9f);

            var lblTitle = new Label
            {
                Text      = "DupeCat",
                Font      = new Font("Segoe UI", 22f, FontStyle.Bold),
                ForeColor = Color.FromArgb(88, 56, 180),
                Location  = new Point(20, 20),
                AutoSize  = true
            };

            var lblSub = new Label
            {
                Text     = "Duplicate File Finder & Catalogue Manager",
                Location = new Point(20, 60),
                AutoSize = true
            };

            // If the assembly has no version, the null-conditional yields null and the label reads
            // just "Version ", since string concatenation treats null as empty.
            var lblVer = new Label
            {
                Text     = "Version " + Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
                Location = new Point(20, 82),
                AutoSize = true,
                ForeColor = Color.DimGray
            };

            var lblRuntime = new Label
            {
                Text     = "Runtime: .NET Framework " + Environment.Version?.ToString(),
                Location = new Point(20, 104),
                AutoSize = true,
                ForeColor = Color.DimGray
            };

            // A borderless, read-only RichTextBox on the Control background looks like a label but
            // still wraps the long multi-line text inside its 400 by 150 area.
            var lblDesc = new RichTextBox
            {
                Text = "DupeCat scans drives and filesystems for duplicate files using a 3-stage " +
                        "SHA-256 hash funnel (size → partial hash → full hash). " +
                        "Supports NTFS, FAT, EXT2/3/4 (via DiscUtils), and raw disk images.\r\n\r\n" +
                        "Join Modes:\r\n" +
                        "  • Safe — duplicates sent to the Recycle Bin\r\n" +
                        "  • Nuclear — permanently deleted (irreversible)\r\n" +
                        "  • Move+Hardlink — canonical moved, originals replaced with NTFS hard links\r\n\r\n" +
                        "Windows XP SP3 → Windows 11, all Windows Server versions.\r\n\r\n" +
                        "developed by Alex Sample vacations 2026 with support of great little advisor - gemini 3.1 pro ;)",
                Location  = new Point(20, 130),
                Size      = new Size(400, 150),
                ReadOnly  = true,
                BorderStyle = BorderStyle.None,
                BackColor = SystemColors.Control,
                Font      = new Font("Segoe UI", 8.5f)
            };

            var btnOK = new Button
            {
                Text     = "OK",
                Location = new Point(ClientSize.Width - 100, ClientSize.Height - 42),
                Size     = new Size(80, 30),
                DialogResult = DialogResult.OK
            };

            Controls.AddRange(new Control[] { lblTitle, lblSub, lblVer, lblRuntime, lblDesc, btnOK });
            AcceptButton = btnOK;
        }
    }
}
