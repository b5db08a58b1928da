using System;
using System.IO;
using Xunit;

// keyInfo is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataBaseSYN.Tests
{
    /// <summary>
    /// Each test runs in a folder of its own, which is the current directory that the stand-ins keep their data in.
    /// </summary>
    public abstract class Workspace : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "DataBaseSYN.Tests", Guid.NewGuid().ToString("N"));

        protected Workspace()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Folder, true);
        }
    }
}
