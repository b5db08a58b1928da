using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        private readonly List<Process> started = new List<Process>();

        protected Workspace()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        /// <summary>
        /// Runs a program beside the tests under mono in this folder and returns the first line it prints.
        /// </summary>
        protected string Start(string program, string arguments = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            Process process = Process.Start(info);
            started.Add(process);
            return process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            foreach (Process process in started)
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Folder, true);
        }
    }
}
