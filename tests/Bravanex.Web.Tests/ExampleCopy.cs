/*
 * Gives each test its own copy of the example site in a uniquely named temporary folder, with the
 * compilation debug flag set as asked, and deletes the copy in Dispose. Site builds on this class
 * to serve the copy. Tests in this assembly run one at a time, which keeps CompressorTests' change
 * of the process-wide working directory from reaching other tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bravanex.Web.Tests
{
    // A temporary copy of example/ without what its build and its start write, removed on Dispose.
    public class ExampleCopy : IDisposable
    {
        /// <summary>
        /// Five folders up from where the test assembly runs, made absolute so that Copy can cut
        /// its length off every subfolder path.
        /// </summary>
        internal static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example"));

        /// <summary>
        /// These paths are relative to Example, so Scripts/Resources is skipped only at that depth.
        /// </summary>
        private static readonly string[] Written = { "Bin", "Cache", Path.Combine("Scripts", "Resources") };

        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));

        public ExampleCopy(bool debug)
        {
            Copy(Example, Folder);
            var webConfig = Path.Combine(Folder, "Web.config");
            // Only the text debug="true" is replaced, so the flag takes effect only where the
            // example's Web.config carries that exact text.
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("debug=\"true\"", "debug=\"" + (debug ? "true" : "false") + "\""));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            // The relative name is taken from the example root, not from the folder being copied,
            // so nested entries compare with the platform separator.
            foreach (var folder in Directory.GetDirectories(from).Where(folder => !Written.Contains(folder.Substring(Example.Length + 1))))
            {
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        internal string Read(string path)
        {
            return File.ReadAllText(Path.Combine(Folder, path));
        }

        // Runs xbuild on the copy's Example.csproj, with the library this test project was built
        // against in its Bin.
        internal void RunTasks(string arguments = "")
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Bin"));
            // File.Copy does not overwrite, so a second RunTasks on the same copy throws
            // IOException.
            foreach (var name in new[] { "Bravanex.Web.dll", "AjaxMin.dll", "NUglify.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Folder, "Bin", name));
            }

            var start = new ProcessStartInfo("xbuild", "Example.csproj " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all has Mono ignore case and backslashes in paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var xbuild = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall xbuild; on
                // failure the output becomes the assertion message.
                var output = xbuild.StandardOutput.ReadToEnd();
                xbuild.WaitForExit();
                Assert.True(xbuild.ExitCode == 0, output);
            }
        }

        /// <summary>
        /// Virtual so that Site can stop its server before the folder is removed.
        /// </summary>
        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
