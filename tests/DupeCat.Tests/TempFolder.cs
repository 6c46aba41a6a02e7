using System;
using System.IO;
using Xunit;

// The hash cache and the default catalogue live in the working directory, which the tests change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DupeCat.Tests
{
    /// <summary>A fresh folder that is also the working directory until disposed.</summary>
    public sealed class TempFolder : IDisposable
    {
        private readonly string _oldDirectory = Environment.CurrentDirectory;

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dupecat-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        /// <summary>Writes the text to a file under this folder and returns its full path.</summary>
        public string Write(string relativePath, string text)
        {
            string full = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Directory.Delete(Path, true);
        }
    }
}
