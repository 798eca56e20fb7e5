/*
 * Checks frmMain's newest-file search and its zip folder helper, the status the form shows when no
 * PVS install is found, and ServiceHelper's refusal of a missing executable. All of these run
 * inside the test process rather than through run.sh.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Obrotro.Common.HelperClasses;
using Xunit;

namespace PVSDataCollector.Tests
{
    public class FormTests
    {
        [Fact]
        public void GetNewestFileFindsTheNewestZipInSubfolders()
        {
            string root = Repo.TempFolder();
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            // An empty folder tree yields null, even when it has subfolders.
            Assert.Null(frmMain.GetNewestFile(new DirectoryInfo(root)));
            File.WriteAllText(Path.Combine(root, "old.zip"), "");
            // old.zip is dated an hour back and newer.txt is written last. So new.zip wins only if
            // non-zip files are ignored and subfolders are searched.
            File.SetLastWriteTime(Path.Combine(root, "old.zip"), DateTime.Now.AddHours(-1));
            File.WriteAllText(Path.Combine(root, "a", "b", "new.zip"), "");
            File.WriteAllText(Path.Combine(root, "newer.txt"), "");
            Assert.Equal("new.zip", frmMain.GetNewestFile(new DirectoryInfo(root)).Name);
            Directory.Delete(root, true);
        }

        [Fact]
        public void AddFolderToZipNamesEntriesFromTheRoot()
        {
            string root = Repo.TempFolder();
            Directory.CreateDirectory(Path.Combine(root, "H", "Logs"));
            File.WriteAllText(Path.Combine(root, "H", "a.csv"), "a");
            File.WriteAllText(Path.Combine(root, "H", "Logs", "b.log"), "b");
            string zipPath = Path.Combine(root, "out.zip");
            using (var form = new frmMain())
            using (ZipFile zip = ZipFile.Create(zipPath))
            {
                zip.BeginUpdate();
                // Passing root with a trailing slash as the base makes entry names relative to
                // root. Folders get entries ending in a slash.
                form.addFolderToZip(zip, root + "/", Path.Combine(root, "H"));
                zip.CommitUpdate();
            }
            using (var zip = new ZipFile(zipPath))
                Assert.Equal(new[] { "H/", "H/Logs/", "H/Logs/b.log", "H/a.csv" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            Directory.Delete(root, true);
        }

        [Fact]
        public void StartWithoutPvsShowsNotDetected()
        {
            // Pointing Mono's registry at an empty folder leaves no ProvisioningServer key, so the
            // form reports PVS as not detected.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Repo.TempFolder());
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\ProvisioningServer"));
            string output = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Dns.GetHostName());
            using (var form = new frmMain())
            {
                form.Show();
                Application.DoEvents();
                var status = (RichTextBox)typeof(frmMain).GetField("rtbStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                int at = status.Text.IndexOf("not detected");
                Assert.True(at > 0, status.Text);
                // Selecting the first five characters of the message lets SelectionColor show that
                // it was written in red.
                status.Select(at, 5);
                Assert.Equal(Color.Red.ToArgb(), status.SelectionColor.ToArgb());
                // After two seconds no per-host output folder may exist, which shows that no
                // collection has started.
                System.Threading.Thread.Sleep(2000);
                Assert.False(Directory.Exists(output));
                form.Close();
            }
        }

        [Fact]
        public void InstallServiceRefusesAMissingExecutable()
        {
            Assert.False(ServiceHelper.InstallService("PVSTest", "PVS Test", Path.Combine(Repo.TempFolder(), "missing.exe")));
        }
    }
}
