/*
 * Runs the whole collector end to end through ProgramRun, answering its windows as a user would,
 * then checks the zip bundle it leaves behind. Each test picks a fixture for run.sh, drives the
 * connect dialog and presses Close. Only then does it open the single PVS_Server_*.zip found in
 * the expected folder. The table CSVs the SoapServer serves, kept in Tables, are the expected
 * contents of the collected PVSData files.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace PVSDataCollector.Tests
{
    public class CollectionTests
    {
        static readonly string Host = Dns.GetHostName();
        static readonly string Tables = Path.Combine(Repo.Root, "stubs", "PvsSoapServer", "tables");

        [Fact]
        public void StandaloneCollectionWithPvs6()
        {
            using (var run = new ProgramRun())
            {
                // Windows keeps a service path that holds spaces in quotes.
                string registry = Path.Combine(run.Work, "registry");
                // The pvs6 registry fixture is copied into the work folder. Its StreamService
                // path, stored as an expandable value with %SystemDrive%, is rewritten as a plain
                // quoted string under this run's SystemDrive, so the services report has to handle
                // a quoted path.
                Repo.CopyFolder(Path.Combine(Repo.Root, "stubs", "registry", "pvs6"), registry);
                string streamService = Path.Combine(registry, "LocalMachine", "system", "currentcontrolset", "services", "streamservice", "values.xml");
                File.WriteAllText(streamService, File.ReadAllText(streamService).Replace("\"expand\">%SystemDrive%/Program Files/Obrotro/Provisioning Services/StreamProcess.exe",
                    "\"string\">\"" + run.SystemDrive + "/Program Files/Obrotro/Provisioning Services/StreamProcess.exe\""));
                run.Start("6");
                run.Click("Connect");
                run.Window("http://uploads.example");
                run.Finish();

                // The per-host folder the data was gathered in is gone after the run; only the
                // bundle holds its contents.
                Assert.False(Directory.Exists(Path.Combine(run.Program, Host)));
                using (ZipFile zip = run.Bundle(run.Program))
                {
                    string[] tables = { "farm", "addomain", "collection", "deviceinfo", "devicestatus", "diskinfo", "disklocator", "server", "serverinfo", "site", "siteview", "store" };
                    // Only addomain has a different file name: it is compared with addomains.csv.
                    foreach (string table in tables)
                        Assert.Equal(File.ReadAllLines(Path.Combine(Tables, (table == "addomain" ? "addomains" : table) + ".csv")), ProgramRun.Lines(zip, Host + "/PVSData/" + table + ".csv"));

                    string[] services = ProgramRun.Lines(zip, Host + "/PVSServices.csv");
                    // The eight lines are a header and seven services. Skip(3) drops each line's
                    // first three columns, so only the remaining columns are compared.
                    Assert.Equal(8, services.Length);
                    Assert.Equal(new[] { "4,0,LocalSystem", "3,0,LocalSystem", "3,0,LocalSystem", @"2,1,.\pvsadmin", "2,1,LocalSystem", "2,0,LocalSystem", @"3,0,NT AUTHORITY\NetworkService" },
                        services.Skip(1).Select(l => string.Join(",", l.Split(',').Skip(3))));

                    Assert.Equal(new[] { "PVSVersion", "6.1.0" }, ProgramRun.Lines(zip, Host + "/PVSVersion.csv"));
                    string manifest = string.Join("", ProgramRun.Lines(zip, "Manifest.xml"));
                    Assert.Contains("<ProductVersion>6.1.0</ProductVersion>", manifest);
                    Assert.Contains("cdf_modules=\"None\" cdf_trace=\"False\"", manifest);

                    foreach (string name in new[] { "PVSLogs/Stream.log", "PVSLogs/soapserver.log", "PVSConfigs/logging.config", "PVSConfigs/StreamProcess.exe.config", "PVSConfigs/soapserver.exe.config", "PVSConfigs/ConfigWizard.log", "Ports.csv", "Processes.csv", "Manifest.xml" })
                        Assert.NotNull(zip.GetEntry(Host + "/" + name));
                    // The collector's own log is bundled under a name that starts with
                    // PVSDataCollector__ and ends in .log, so only the prefix and suffix are
                    // checked.
                    Assert.Contains(zip.Cast<ZipEntry>(), e => e.Name.StartsWith(Host + "/PVSDataCollector__") && e.Name.EndsWith(".log"));
                }
            }
        }

        [Fact]
        public void CdfModeWithPvs7()
        {
            using (var run = new ProgramRun())
            {
                run.Start("7");
                // The 7 fixture first shows a window with an OK button, which is answered before
                // the connect dialog.
                run.Click("OK");
                run.Click("Connect");
                run.Finish();

                using (ZipFile zip = run.Bundle(run.Program))
                {
                    Assert.Equal(new[] { "IsCDFMonitorInstalled,CDFMonitorSvcStatus", "0,NotInstalled" }, ProgramRun.Lines(zip, Host + "/CDFMonitorStatus.csv"));
                    // The log-config step is skipped in CDF mode, so g_destPath still points at
                    // PVSLogs when the ConfigWizard logs are copied.
                    Assert.NotNull(zip.GetEntry(Host + "/PVSLogs/ConfigWizard.log"));
                    Assert.Equal(new[] { "PVSVersion", "7.15.0" }, ProgramRun.Lines(zip, Host + "/PVSVersion.csv"));
                }
            }
        }

        [Fact]
        public void ToolkitLayout()
        {
            // When this folder exists at the file system root, the bundle goes under SystemDrive's
            // ObrotroDiagnostics/data with a PVS- host folder instead of beside the program. The
            // finally block removes the folder so the other tests still get the default layout.
            Directory.CreateDirectory("/ObrotroDiagnostics");
            try
            {
                using (var run = new ProgramRun())
                {
                    run.Start("6");
                    run.Click("Connect");
                    run.Finish();

                    string data = Path.Combine(run.SystemDrive, "ObrotroDiagnostics", "data");
                    Assert.False(Directory.Exists(Path.Combine(data, "PVS-" + Host)));
                    Assert.False(Directory.Exists(Path.Combine(run.Program, Host, "PVSData")));
                    using (ZipFile zip = run.Bundle(data))
                    {
                        Assert.NotNull(zip.GetEntry("PVS-" + Host + "/PVSData/farm.csv"));
                        Assert.NotNull(zip.GetEntry("PVS-" + Host + "/PVSServices.csv"));
                        Assert.NotNull(zip.GetEntry("PVS-" + Host + "/PVSVersion.csv"));
                    }
                }
            }
            finally
            {
                Directory.Delete("/ObrotroDiagnostics", true);
            }
        }

        [Fact]
        public void DialogCancelledAndLogFolderMissing()
        {
            using (var run = new ProgramRun())
            {
                // The systemdrive fixture is copied in and its Log folder removed, so the
                // collector finds no log folder to copy.
                Repo.CopyFolder(Path.Combine(Repo.Root, "stubs", "systemdrive"), run.SystemDrive);
                Directory.Delete(Path.Combine(run.SystemDrive, "ProgramData", "Obrotro", "Provisioning Services", "Log"), true);
                run.Start("6");
                run.Window("Connect");
                // Tabbing from the user name onto Connect only moves the focus; nothing is read.
                Repo.Run("xdotool", "key Tab Tab Tab");
                // The main window's Cancel is shown while the collection runs, beside the dialog's.
                Assert.Equal(2, Repo.Run("xdotool", "search --onlyvisible --name '^Cancel$'").Split('\n').Length);
                run.Click("Cancel");
                run.Finish();

                using (ZipFile zip = run.Bundle(run.Program))
                {
                    // && binds tighter than ||, so no entry may lie under PVSData and no file may
                    // lie under the host's PVSLogs. Folder entries under PVSLogs are allowed.
                    Assert.DoesNotContain(zip.Cast<ZipEntry>(), e => e.Name.Contains("/PVSData/") || e.Name.StartsWith(Host + "/PVSLogs/") && e.IsFile);
                    // Cancelling the dialog skips the table reads, yet the config files are still
                    // bundled.
                    Assert.NotNull(zip.GetEntry(Host + "/PVSConfigs/logging.config"));
                }
            }
        }

        [Fact]
        public void StandInNotRunning()
        {
            using (var run = new ProgramRun())
            {
                run.Start("6");
                run.Window("Connect");
                // The server is stopped only once the dialog is up, so the program starts normally
                // but its Connect fails.
                Repo.Run("pkill", "-f PvsSoapServer.exe");
                run.Click("Connect");
                // The failed connection is reported, and no table is read.
                run.Click("OK");
                run.Finish();

                using (ZipFile zip = run.Bundle(run.Program))
                    Assert.DoesNotContain(zip.Cast<ZipEntry>(), e => e.Name.Contains("/PVSData/") && e.IsFile);
            }
        }

        [Fact]
        public void ATableThatFailsIsLeftOutAndTheOthersAreKept()
        {
            using (var run = new ProgramRun())
            {
                // The stand-in lacks the last table the dialog reads, store.
                string tables = Repo.TempFolder();
                // Every table file except store.csv is copied into a fresh folder, which the
                // restarted server then serves.
                foreach (string table in Directory.GetFiles(Tables).Where(t => !t.EndsWith("store.csv")))
                    File.Copy(table, Path.Combine(tables, Path.GetFileName(table)));
                run.Start("6");
                run.Window("Connect");
                Repo.Run("pkill", "-f PvsSoapServer.exe");
                // The pgrep pattern starts with [P] so it does not match the sh command line that
                // holds it. The loop waits until the old server has exited before the new one is
                // started.
                Repo.Run("sh", "-c \"while pgrep -f '[P]vsSoapServer.exe'; do sleep 0.2; done\"");
                Process server = StandIn.Start(54322, tables);
                try
                {
                    run.Click("Connect");
                    run.Finish();
                }
                finally
                {
                    // The finally block stops the server and removes the tables even when a click
                    // or the wait for exit fails.
                    server.Kill();
                    Directory.Delete(tables, true);
                }

                using (ZipFile zip = run.Bundle(run.Program))
                {
                    string[] written = zip.Cast<ZipEntry>().Where(e => e.Name.Contains("/PVSData/") && e.IsFile).Select(e => Path.GetFileName(e.Name)).ToArray();
                    // Of the twelve tables the collector reads, only store is missing, which
                    // leaves eleven files.
                    Assert.Equal(11, written.Length);
                    Assert.DoesNotContain("store.csv", written);
                    // A table read before the failing one is still written in full.
                    Assert.Equal(File.ReadAllLines(Path.Combine(Tables, "siteview.csv")), ProgramRun.Lines(zip, Host + "/PVSData/siteview.csv"));
                }
            }
        }
    }
}
