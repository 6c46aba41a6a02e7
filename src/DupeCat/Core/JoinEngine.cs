using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.FileIO;

namespace DupeCat.Core
{
    /// <summary>
    /// Joins duplicate groups: every group keeps its canonical file and acts on each other file
    /// according to the join mode.
    /// </summary>
    public static class JoinEngine
    {
        /// <summary>One planned or executed file operation.</summary>
        public class JoinOperation
        {
            public string OperationTag { get; set; }
            public string SourcePath { get; set; }
            public string DestPath { get; set; }
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// A dry run only lists the operations. A real run performs them in order, reporting each
        /// through <paramref name="progress"/>; a failure is recorded on its operation and the run
        /// goes on. Files that were removed or replaced by a link leave their group.
        /// </summary>
        public static List<JoinOperation> Execute(List<DuplicateGroup> groups, JoinMode mode, string destinationFolder, bool dryRun, Action<string> progress = null)
        {
            List<JoinOperation> ops = new List<JoinOperation>();
            foreach (DuplicateGroup group in groups)
            {
                FileEntry canonical = group.Canonical;
                if (canonical == null) continue;
                List<FileEntry> duplicates = group.Duplicates.ToList();
                string linkTarget = canonical.FullPath;

                if (mode == JoinMode.MoveAndHardlink)
                {
                    string oldPath = canonical.FullPath;
                    linkTarget = Path.Combine(destinationFolder, canonical.FileName);
                    JoinOperation move = Perform(ops, "MOVE", oldPath, linkTarget, dryRun, progress,
                        () => File.Move(oldPath, linkTarget));
                    if (!dryRun)
                    {
                        if (!move.Success) continue;
                        canonical.FullPath = linkTarget;
                    }
                    Perform(ops, "HARDLINK", oldPath, linkTarget, dryRun, progress,
                        () => CreateHardLink(oldPath, linkTarget));
                }

                foreach (FileEntry dup in duplicates)
                {
                    string path = dup.FullPath;
                    JoinOperation op;
                    switch (mode)
                    {
                        case JoinMode.SafeRecycleBin:
                            op = Perform(ops, "RECYCLE", path, null, dryRun, progress,
                                () => FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin));
                            break;
                        case JoinMode.Nuclear:
                            op = Perform(ops, "DELETE", path, null, dryRun, progress, () => File.Delete(path));
                            break;
                        default:
                            op = Perform(ops, "HARDLINK", path, linkTarget, dryRun, progress,
                                () => ReplaceWithHardLink(path, linkTarget));
                            break;
                    }
                    if (op.Success) group.Files.Remove(dup);
                }
            }
            return ops;
        }

        private static JoinOperation Perform(List<JoinOperation> ops, string tag, string source, string dest,
            bool dryRun, Action<string> progress, Action action)
        {
            JoinOperation op = new JoinOperation { OperationTag = tag, SourcePath = source, DestPath = dest };
            ops.Add(op);
            if (dryRun) return op;

            progress?.Invoke(tag + ": " + source);
            try
            {
                action();
                op.Success = true;
            }
            catch (Exception ex)
            {
                op.ErrorMessage = ex.Message;
            }
            return op;
        }

        /// <summary>
        /// The file is set aside until the link stands, and put back if the link fails.
        /// </summary>
        private static void ReplaceWithHardLink(string path, string existingPath)
        {
            string aside = path + ".dupecat-join";
            File.Move(path, aside);
            try
            {
                CreateHardLink(path, existingPath);
            }
            catch
            {
                File.Move(aside, path);
                throw;
            }
            File.Delete(aside);
        }

        private static void CreateHardLink(string newPath, string existingPath)
        {
            if (!NativeMethods.CreateHardLink(newPath, existingPath, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
