/*
 * Provides the plumbing shared by the tests. Repo finds the repository root and runs commands, and
 * StandIn starts the SoapServer under mono. ProgramRun launches the collector through
 * stubs/run.sh, finds and clicks its windows with xdotool, and opens the zip it writes. Parallel
 * runs are turned off for the assembly because the tests share one display, fixed ports and
 * processes matched by pkill. A ProgramRun is used in this order: Start, any Window or Click
 * calls, Finish, then Bundle. Disposing it ends a program that is still running and deletes the
 * work folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PVSDataCollector.Tests
{
    static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until it reaches a folder that holds stubs/run.sh.
            while (!File.Exists(Path.Combine(dir, "stubs", "run.sh")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pvsdc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string file, string arguments, int seconds = 60)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                // Standard output is read to its end before WaitForExit, so a child that writes a
                // lot cannot block on a full pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(seconds * 1000);
                return output.Trim();
            }
        }

        public static void CopyFolder(string from, string to)
        {
            // cp -r creates to as a copy of from when to does not exist yet. If to already exists,
            // from is copied into it as a subfolder instead.
            Run("cp", "-r \"" + from + "\" \"" + to + "\"");
        }
    }

    /// <summary>The SOAP server stand-in, started on its own port.</summary>
    static class StandIn
    {
        public static Process Start(int port, string tables = null)
        {
            string exe = Path.Combine(Repo.Root, "stubs", "PvsSoapServer", "bin", "Debug", "net48", "PvsSoapServer.exe");
            string arguments = "\"" + exe + "\" --port " + port + (tables == null ? "" : " --tables \"" + tables + "\"");
            var info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            Process server = Process.Start(info);
            // ReadLine blocks until the server prints its first line, so the caller connects only
            // after the server reports listening.
            Assert.Contains("listening", server.StandardOutput.ReadLine());
            return server;
        }
    }

    /// <summary>
    /// Runs the program as the README starts it (stubs/run.sh) and answers its windows with
    /// xdotool on the display the tests run on.
    /// </summary>
    sealed class ProgramRun : IDisposable
    {
        public readonly string Work = Repo.TempFolder();
        private Process script;

        public string Program { get { return Path.Combine(Work, "program"); } }
        public string SystemDrive { get { return Path.Combine(Work, "systemdrive"); } }

        public void Start(string fixture)
        {
            var info = new ProcessStartInfo("sh", "\"" + Path.Combine(Repo.Root, "stubs", "run.sh") + "\" " + fixture) { UseShellExecute = false };
            info.EnvironmentVariables["PVS_WORK"] = Work;
            script = Process.Start(info);
        }

        /// <summary>The newest visible window whose name is exactly this.</summary>
        public string Window(string name, int seconds = 180)
        {
            // xdotool's search may end early without a window (an X error when a window goes
            // away while it searches): search again until the deadline.
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            string found = "";
            // left is recomputed from the deadline and rounded up: with 180 seconds and a search
            // that fails after 3, the next try gets 177. timeout limits xdotool to left seconds,
            // and Run waits five seconds more.
            for (int left = seconds; found == "" && left > 0; left = (int)Math.Ceiling((deadline - DateTime.Now).TotalSeconds))
                found = Repo.Run("timeout", left + " xdotool search --sync --onlyvisible --name '^" + name + "$'", left + 5);
            Assert.False(found == "", "no window named " + name);
            // Ids are compared as numbers and the largest is taken as the newest window.
            return found.Split('\n').OrderBy(id => long.Parse(id)).Last();
        }

        public void Click(string name)
        {
            // The click lands 10 pixels in from the window's top-left corner.
            Repo.Run("xdotool", "mousemove --window " + Window(name) + " 10 10 click 1");
        }

        /// <summary>Waits for the end of the chain (the Close button), then presses Close.</summary>
        public void Finish()
        {
            Click("Close");
            Assert.True(script.WaitForExit(60000));
        }

        public ZipFile Bundle(string folder)
        {
            string[] zips = Directory.GetFiles(folder, "PVS_Server_*.zip");
            Assert.Single(zips);
            return new ZipFile(zips[0]);
        }

        public static string[] Lines(ZipFile zip, string name)
        {
            ZipEntry entry = zip.GetEntry(name);
            Assert.True(entry != null, name + " missing");
            using (var reader = new StreamReader(zip.GetInputStream(entry)))
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l.Length > 0).ToArray();
        }

        public void Dispose()
        {
            if (script != null && !script.HasExited)
            {
                // The collector runs under mono, so pkill finds it by its command line.
                Repo.Run("pkill", "-f \"mono PVSDataCollector.exe\"");
                script.WaitForExit(10000);
            }
            Directory.Delete(Work, true);
        }
    }
}
