using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DupeCat.Core;
using DupeCat.Forms;
using Xunit;

namespace DupeCat.Tests
{
    /// <summary>The hard-link cases need the kernel32 stand-in preloaded, as the README's test command does.</summary>
    public class JoinEngineTests
    {
        /// <summary>A group of three identical files; the first is canonical.</summary>
        private static DuplicateGroup MakeGroup(TempFolder dir)
        {
            var group = new DuplicateGroup { Hash = "h" };
            foreach (string name in new[] { "keep.txt", "dup1.txt", "dup2.txt" })
                group.Files.Add(new FileEntry { FullPath = dir.Write(name, "content"), Size = 7 });
            group.Files[0].IsCanonical = true;
            return group;
        }

        /// <summary>True when a write through one path shows through the other.</summary>
        private static bool SameFile(string path, string other)
        {
            File.AppendAllText(path, "+");
            bool same = File.ReadAllText(other) == File.ReadAllText(path);
            File.WriteAllText(path, "content");
            return same;
        }

        [Fact]
        public void SafeModeRecyclesDuplicates()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                string[] dups = group.Duplicates.Select(f => f.FullPath).ToArray();
                var messages = new List<string>();

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.SafeRecycleBin, null, dryRun: false, progress: messages.Add);

                Assert.Equal(new[] { "RECYCLE", "RECYCLE" }, ops.Select(o => o.OperationTag));
                Assert.All(ops, o => Assert.True(o.Success));
                Assert.Equal(2, messages.Count);
                Assert.All(dups, p => Assert.False(File.Exists(p)));
                Assert.Equal("keep.txt", group.Files.Single().FileName);
            }
        }

        [Fact]
        public void NuclearModeDeletesDuplicates()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.Nuclear, null, false);

                Assert.Equal(new[] { "DELETE", "DELETE" }, ops.Select(o => o.OperationTag));
                Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(dir.Path).Select(Path.GetFileName));
                Assert.Single(group.Files);
            }
        }

        [Fact]
        public void MoveAndHardlinkMovesCanonicalAndLinksEveryOriginalPath()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                string[] originals = group.Files.Select(f => f.FullPath).ToArray();
                string dest = Directory.CreateDirectory(Path.Combine(dir.Path, "dest")).FullName;

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.MoveAndHardlink, dest, false);

                Assert.Equal(new[] { "MOVE", "HARDLINK", "HARDLINK", "HARDLINK" }, ops.Select(o => o.OperationTag));
                Assert.All(ops, o => Assert.True(o.Success, o.ErrorMessage));
                string moved = Path.Combine(dest, "keep.txt");
                Assert.Equal(moved, group.Files.Single().FullPath);
                Assert.All(originals, p => Assert.True(SameFile(moved, p)));
            }
        }

        [Fact]
        public void InPlaceHardlinkReplacesDuplicatesWithLinksToCanonical()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                string canonical = group.Canonical.FullPath;
                string[] dups = group.Duplicates.Select(f => f.FullPath).ToArray();

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.InPlaceHardlink, null, false, null);

                Assert.All(ops, o => Assert.True(o.Success, o.ErrorMessage));
                Assert.All(dups, p => Assert.True(SameFile(canonical, p)));
                Assert.Single(group.Files);
                Assert.Equal(3, Directory.GetFiles(dir.Path).Length);
            }
        }

        [Fact]
        public void DryRunListsOperationsAndTouchesNothing()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                string dest = Directory.CreateDirectory(Path.Combine(dir.Path, "dest")).FullName;

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.MoveAndHardlink, dest, dryRun: true);

                Assert.Equal(4, ops.Count);
                Assert.All(ops, o => Assert.False(o.Success));
                Assert.Equal(3, group.Files.Count);
                Assert.Equal(3, Directory.GetFiles(dir.Path).Length);
                Assert.Empty(Directory.GetFiles(dest));
                Assert.False(SameFile(group.Files[0].FullPath, group.Files[1].FullPath));
            }
        }

        [Fact]
        public void FailedOperationIsRecordedAndTheRestStillRun()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                FileEntry gone = group.Files[1];
                File.Delete(gone.FullPath);

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.InPlaceHardlink, null, false, null);

                Assert.False(ops[0].Success);
                Assert.NotEmpty(ops[0].ErrorMessage);
                Assert.True(ops[1].Success, ops[1].ErrorMessage);
                // The failed duplicate stays in the group beside the canonical.
                Assert.Equal(new[] { group.Files[0], gone }, group.Files);
            }
        }

        [Fact]
        public void FailedMoveMakesNoLinksForItsGroup()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.MoveAndHardlink, Path.Combine(dir.Path, "missing"), false);

                Assert.Equal("MOVE", ops.Single().OperationTag);
                Assert.False(ops[0].Success);
                Assert.Equal(3, group.Files.Count);
                Assert.True(File.Exists(group.Files[0].FullPath));
            }
        }

        [Fact]
        public void HardlinkFailureCarriesTheWin32Message()
        {
            using (var dir = new TempFolder())
            {
                DuplicateGroup group = MakeGroup(dir);
                // The canonical is gone, so there is nothing to link to; the duplicate is put back.
                File.Delete(group.Files[0].FullPath);

                var ops = JoinEngine.Execute(new List<DuplicateGroup> { group }, JoinMode.InPlaceHardlink, null, false, null);

                Assert.All(ops, o => Assert.False(o.Success));
                Assert.All(group.Duplicates, f => Assert.Equal("content", File.ReadAllText(f.FullPath)));
                Assert.Equal(new System.ComponentModel.Win32Exception(2).Message, ops[0].ErrorMessage);
            }
        }

        [Fact]
        public void ExecuteAsksForTheDestinationWhenMoveAndHardlinkIsChosenAfterASafePreview()
        {
            using (var dir = new TempFolder())
            using (var form = new JoinOptionsForm(new List<DuplicateGroup> { MakeGroup(dir) }))
            using (var answerer = new Timer { Interval = 50 })
            {
                // Every message box is answered Yes, and its caption kept.
                var captions = new List<string>();
                answerer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(box.Text);
                        box.DialogResult = DialogResult.Yes;
                    }
                };
                answerer.Start();
                Action<string> click = name => typeof(JoinOptionsForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });

                click("OnDryRun");
                ((RadioButton)typeof(JoinOptionsForm).GetField("_rbHardlink", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Checked = true;
                click("OnExecute");

                Assert.Equal(new[] { "Missing Destination" }, captions);
                Assert.False(form.WasExecuted);
                Assert.Equal(3, Directory.GetFiles(dir.Path).Length);
            }
        }
    }
}
