/*
 * Exports the Windows Application and System event logs to CSV files in a per-host collection
 * folder, and gathers the host name, the output folder, the PVS database report path and details
 * of the BNBOOTP, BNPXE and BNAbs services into static fields. The background-worker handlers
 * write into GlobalSystemInfoClass and GlobalServicesClass, and every output path is built from
 * g_systemDrive, g_hostName and IsExist. So the host name must be set and the folder created
 * before GetEventLogs or the report-path handler run. Status text reaches rtbStatus through
 * Invoke, and each step writes a timestamped Trace line naming its method. Most failures are
 * caught and reported, so a missing log or service leaves its file or fields unfilled while
 * collection goes on.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;

#endregion

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Exports the Application log, then the System log, newest record first. The two sections
        /// are independent: a handled failure in the first is reported and the second still runs.
        /// Each section ends with a "Finished" status line whether its export succeeded or was
        /// caught as one of the handled exception types.
        /// </summary>
        private void GetEventLogs()
        {
            #region Get Application Event Log

            // The outer try covers setup: building the path, deleting the old file and creating
            // the query. The inner try covers opening the reader and writer and reading records.
            // Both handle the same three exception types. Any other exception from setup, such as
            // an IOException when the old file is locked, is not caught in this method.
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Getting Windows Event Logs..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }));

                EventLogSession session = new EventLogSession();
                // The export goes into the collection folder that IsExist chooses, so the host
                // name must be set and that folder created before this runs.
                string appLogExportFile = (IsExist ? GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName : Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName) + "\\Application.csv";

                // The writer below opens in append mode, so deleting first makes the file hold one
                // header and only this run's rows; without it a rerun would add a second header
                // and a second copy of the events.
                if (File.Exists(appLogExportFile))
                {
                    File.Delete(appLogExportFile);
                }

                // In the Windows event query syntax every record carries a System element, so this
                // XPath matches all events in the log.
                string query = "*[System]";

                EventLogQuery eventsQuery = new EventLogQuery("Application", PathType.LogName, query);
                // Reading in reverse makes the CSV run from the newest event down to the oldest.
                eventsQuery.ReverseDirection = true;

                try
                {
                    // Both reader and writer are disposed on leaving the block, even when an
                    // exception escapes to the catches below, so the CSV is flushed and closed
                    // before the error is reported.
                    using (EventLogReader logReader = new EventLogReader(eventsQuery))
                    using (StreamWriter outfile = new StreamWriter(appLogExportFile, true))
                    {
                        // The header goes out before any record is read, so an empty log still
                        // produces a file holding only this line.
                        outfile.WriteLine("Level,Date and Time,Source,Event ID,Task Category");
                        // ReadEvent returns null once the log is exhausted, which ends the loop.
                        for (EventRecord eventInstance = logReader.ReadEvent(); null != eventInstance; eventInstance = logReader.ReadEvent())
                        {
                            try
                            {
                                // Each row has a sixth field, the formatted description, after the
                                // five columns named in the header; a description that cannot be
                                // formatted is left empty. Text fields are quoted where needed. If
                                // one record fails here, only that record is skipped and the loop
                                // goes on to the next.
                                outfile.WriteLine(Csv.Field(eventInstance.LevelDisplayName) + ',' + eventInstance.TimeCreated + ',' + Csv.Field(eventInstance.ProviderName) + ',' + eventInstance.Id + ',' + eventInstance.Task + ',' + Csv.Field(eventInstance.FormatDescription()));
                            }
                            catch (Exception excExportApplicationLog)
                            {
                                // Frame 0 of a fresh StackTrace is the method running this line,
                                // so each Trace entry reads: timestamp, tab, method signature,
                                // tab, exception text.
                                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\t" + excExportApplicationLog.ToString());
                            }
                        }

                        // This message appears only after the whole loop has finished and only
                        // when the reader and writer opened without throwing.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            rtbStatus.AppendText("Collecting Application Events Log..." + Environment.NewLine);
                            rtbStatus.ScrollToCaret();
                        }));
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Reached when reading the log or creating the CSV is refused; the reason is
                    // shown in the status box and traced.
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText("You do not have the correct permissions. Try running with administrator privileges. " + ex.ToString() + Environment.NewLine)));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tYou do not have the correct permissions. Try running with administrator privileges. " + ex.ToString());
                }
                catch (EventLogNotFoundException e)
                {
                    // EventLogNotFoundException derives from EventLogException, so it must be
                    // caught first; putting the base type earlier would make this handler
                    // unreachable and the code would not compile.
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows Application Event Log not found." + e.ToString());
                }
                catch (EventLogException e)
                {
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows Application Event Log Exception: " + e.ToString());
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText("You do not have the correct permissions. Try running with administrator privileges. " + ex.ToString() + Environment.NewLine)));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tYou do not have the correct permissions. Try running with administrator privileges. " + ex.ToString());
            }
            catch (EventLogNotFoundException e)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows Application Event Log not found." + e.ToString());
            }
            catch (EventLogException e)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows Application Event Log Exception: " + e.ToString());
            }

            // Shown after success and after any of the handled failures above alike.
            this.Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Finished Collecting Application Event Logs..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }));


            #endregion

            #region Get System Event Log

            // Mirrors the Application section with the System log and System.csv; its variables
            // live in their own try scope, so the names used above can be declared again.
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Collecting Windows System Events Log..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }));

                EventLogSession session = new EventLogSession();
                // Same folder rule as the Application export; with IsExist set and a host named
                // HOST1, the path ends in ObrotroDiagnostics\data\PVS-HOST1\System.csv on the
                // system drive.
                string sysLogExportFile = (IsExist ? GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName : Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName) + "\\System.csv";

                // Deleted for the same reason as Application.csv: the writer appends.
                if (File.Exists(sysLogExportFile))
                {
                    File.Delete(sysLogExportFile);
                }

                string query = "*[System]";

                // Only the log name differs from the Application query; the match-everything XPath
                // and newest-first order are the same.
                EventLogQuery eventsQuery = new EventLogQuery("System", PathType.LogName, query);
                eventsQuery.ReverseDirection = true;

                try
                {
                    using (EventLogReader logReader = new EventLogReader(eventsQuery))
                    using (StreamWriter outfile = new StreamWriter(sysLogExportFile, true))
                    {
                        outfile.WriteLine("Level,Date and Time,Source,Event ID,Task Category");
                        for (EventRecord eventInstance = logReader.ReadEvent(); null != eventInstance; eventInstance = logReader.ReadEvent())
                        {
                            try
                            {
                                // Same six-field row as the Application export, with the same
                                // per-record skip on failure.
                                outfile.WriteLine(Csv.Field(eventInstance.LevelDisplayName) + ',' + eventInstance.TimeCreated + ',' + Csv.Field(eventInstance.ProviderName) + ',' + eventInstance.Id + ',' + eventInstance.Task + ',' + Csv.Field(eventInstance.FormatDescription()));
                            }
                            catch (Exception excExportSystemLog)
                            {
                                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\t" + excExportSystemLog.ToString());
                            }
                        }

                        // On success two finished messages appear, this one and the one after the
                        // outer try.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            rtbStatus.AppendText("Finished Collecting System Events Log..." + Environment.NewLine);
                            rtbStatus.ScrollToCaret();
                        }));
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText("You do not have the correct permissions. Try running with administrator privileges. " + ex.ToString() + Environment.NewLine)));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tYou do not have the correct permissions. Try running with administrator privileges. " + ex.ToString());
                }
                catch (EventLogNotFoundException e)
                {
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows Application Event Log not found." + e.ToString());
                }
                catch (EventLogException e)
                {
                    this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows System Event Log Exception: " + e.ToString());
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText("You do not have the correct permissions. Try running with administrator privileges. " + ex.ToString() + Environment.NewLine)));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tYou do not have the correct permissions. Try running with administrator privileges. " + ex.ToString());
            }
            catch (EventLogNotFoundException e)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows System Event Log not found." + e.ToString());
            }
            catch (EventLogException e)
            {
                this.Invoke(new MethodInvoker(() => rtbStatus.AppendText(e.ToString())));
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new StackTrace(true).GetFrame(0).GetMethod().ToString() + "\tWindows System Event Log Exception: " + e.ToString());
            }

            this.Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Finished Collecting Windows System Events Log..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }));


            #endregion
        }

        #region Background Worker Events

        /// <summary>
        /// Sets g_hostName, which every output folder and file path in this class includes, so this
        /// worker must complete before the folder, event-log and report-path steps. Dns.GetHostName
        /// is not wrapped in a try; an exception from it ends the DoWork and, as BackgroundWorker
        /// does, is handed to the completion event's Error.
        /// </summary>
        private void bgwGetHostName_DoWork(object sender, DoWorkEventArgs e)
        {
            // Captured at entry so frame 0 is this handler when the Trace line is written.
            StackTrace stkTrace = new StackTrace(true);
            
            GlobalSystemInfoClass.g_hostName = System.Net.Dns.GetHostName();
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tGetting Hostname; Hostname = " + GlobalSystemInfoClass.g_hostName.ToString());
        }

        /// <summary>
        /// Creates the folder that all exports write into. Directory.CreateDirectory also makes
        /// missing parent folders and does nothing if the folder exists, so a rerun does not fail
        /// here.
        /// </summary>
        private void bgwCreateOutputDir_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace stkTrace = new StackTrace(true);

            // This must pick the same branch as the path expressions in GetEventLogs and
            // bgwGetPVSDBInfo_DoWork; if IsExist changed between the calls, files would be written
            // to a folder that was never created.
            if (IsExist)
            {
                // For example, with g_systemDrive "C:" and host "HOST1" this creates
                // C:\ObrotroDiagnostics\data\PVS-HOST1.
                Directory.CreateDirectory(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString());

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCreating Output Directory; " + GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + " created.");
            }
            else
            {
                // Otherwise the folder sits beside the executable and is named by the host name
                // alone, with no PVS- prefix.
                string appPath = Path.GetDirectoryName(Application.ExecutablePath);
                Directory.CreateDirectory(appPath + "\\" + GlobalSystemInfoClass.g_hostName.ToString());

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCreating Output Directory; " + appPath + "\\" + GlobalSystemInfoClass.g_hostName.ToString() + " created.");
            }

        }

        /// <summary>
        /// Stores the path of PVSDBInfo.xml in the collection folder in g_PVSDBInfoRptName, then
        /// shows the frmSOAPConn dialog. The path is set before the dialog is shown. The two
        /// branches differ only in the folder and in the trailing dots of the status text.
        /// </summary>
        private void bgwGetPVSDBInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace stkTrace = new StackTrace(true);

            if (IsExist)
            {
                GlobalSystemInfoClass.g_PVSDBInfoRptName = GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName + "\\PVSDBInfo.xml";

                this.Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Collecting PVS Information..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }));

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tPopping SOAP connection dialog.");

                // ShowDialog blocks this worker until the dialog closes, so the worker does not
                // complete before then; the using disposes the form afterward.
                using (Form getSoapDataForm = new frmSOAPConn())
                    getSoapDataForm.ShowDialog();
            }
            else
            {
                // Same file name as the other branch, placed in the host folder beside the
                // executable.
                GlobalSystemInfoClass.g_PVSDBInfoRptName = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName + "\\PVSDBInfo.xml";

                this.Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Collecting PVS Information" + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }));

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tPopping SOAP connection dialog.");

                // Same modal dialog as the other branch; the worker waits here until the user
                // closes it.
                using (Form getSoapDataForm = new frmSOAPConn())
                    getSoapDataForm.ShowDialog();
            }
        }

        /// <summary>
        /// Fills the BNBOOTP fields in three independent try blocks. The first reads display name,
        /// service name and status from the service controller. The second reads DelayedAutoStart
        /// from the service's registry key. The third reads the logon account and start type. A
        /// failure in one block does not skip the others, and any field whose block fails keeps its
        /// earlier value.
        /// </summary>
        private void bgwGetPVSBootPServiceDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace stkTrace = new StackTrace(true);
            // Constructing the ServiceController does not contact the service; reading DisplayName
            // for a service that is not installed throws, and the bare catch turns that into the
            // status message below.
            try
            {
                using (ServiceController s = new ServiceController("BNBOOTP"))
                {

                    GlobalServicesClass.g_BNBOOTPsvcDisplayName = s.DisplayName.ToString();
                    GlobalServicesClass.g_BNBOOTPsvcName = s.ServiceName.ToString();
                    // Status is an enum, so this stores its name, for example "Running" or
                    // "Stopped".
                    GlobalServicesClass.g_BNBOOTPsvcStatus = s.Status.ToString();

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_BNBOOTPsvcDisplayName.ToString());

                }
            }
            catch
            {
                // DoWork runs off the form's thread, so the message is marshalled onto it through
                // Invoke before touching rtbStatus.
                this.Invoke(new MethodInvoker(() =>
                {
                    string msg = "The Obrotro Provisioning Server BOOTP service was not found in this server." + Environment.NewLine;
                    msg = msg + "If this windows server has Obrotro PVS software installed then Please request the user to Sign-out of this system and try running this tool again." + Environment.NewLine;
                    msg = msg + "This request is made due to Windowsl User Account Profile corruption in this server." + Environment.NewLine;
                    rtbStatus.AppendText(msg);
                    rtbStatus.ScrollToCaret();
                }));
            }

            try
            {
                using (Microsoft.Win32.RegistryKey regBNBOOTPDelayedAutoStart = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNBOOTP"))
                {

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // A present value is stored as its text, for example a DWORD 1 becomes "1".
                    if (regBNBOOTPDelayedAutoStart.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_BNBOOTPDelayedAutoStart = regBNBOOTPDelayedAutoStart.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        // An absent DelayedAutoStart value means the service is not set to delayed
                        // start, so "0" is stored and the field always holds a string once this
                        // block completes.
                        GlobalServicesClass.g_BNBOOTPDelayedAutoStart = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information (BNBOOTP-Get DelayedAutoStart Status): " + ex.ToString());
            }

            try
            {
                // The key is opened again instead of reusing the one above, so this block runs
                // even if the DelayedAutoStart block failed; a missing key leaves both fields
                // unchanged without an exception.
                using (Microsoft.Win32.RegistryKey regBNBOOTPsvcInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNBOOTP"))
                {
                    if (regBNBOOTPsvcInfo != null)
                    {
                        // ObjectName holds the logon account and Start holds the numeric start type.
                        // Both are kept as strings. If either value is absent, ToString throws into
                        // the catch. If ObjectName is absent, neither field is updated; the using
                        // block still closes the key.
                        GlobalServicesClass.g_BNBOOTPLogonAs = regBNBOOTPsvcInfo.GetValue("ObjectName").ToString();
                        // Start is the numeric start type as text, for example "2" for automatic,
                        // "3" for manual or "4" for disabled.
                        GlobalServicesClass.g_BNBOOTPstartType = regBNBOOTPsvcInfo.GetValue("Start").ToString();

                        // Logs the display name saved by the service-controller step; if that step
                        // never set it and the field is null, ToString throws into the catch after
                        // both fields have already been assigned.
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_BNBOOTPsvcDisplayName.ToString());

                        regBNBOOTPsvcInfo.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same three-block collection as the BOOTP handler, for the BNPXE service, writing the
        /// g_BNPXE fields.
        /// </summary>
        private void bgwGetPVSPXEServiceDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace stkTrace = new StackTrace(true);
            try
            {
                // Reading DisplayName throws if BNPXE is not installed, which sends control to the
                // bare catch and its status message.
                using (ServiceController s = new ServiceController("BNPXE"))
                {

                    GlobalServicesClass.g_BNPXEsvcDisplayName = s.DisplayName.ToString();
                    GlobalServicesClass.g_BNPXEsvcName = s.ServiceName.ToString();
                    GlobalServicesClass.g_BNPXEsvcStatus = s.Status.ToString();

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_BNPXEsvcDisplayName.ToString());

                }
            }
            catch
            {
                // Marshalled onto the form's thread for the same reason as in the BOOTP handler;
                // the g_BNPXE service fields keep their earlier values.
                this.Invoke(new MethodInvoker(() =>
                {
                    string msg = "The Obrotro Provisioning Server PXE service was not found in this server." + Environment.NewLine;
                    msg = msg + "If this windows server has Obrotro PVS software installed then Please request the user to Sign-out of this system and try running this tool again." + Environment.NewLine;
                    msg = msg + "This request is made due to Windowsl User Account Profile corruption in this server." + Environment.NewLine;
                    rtbStatus.AppendText(msg);
                    rtbStatus.ScrollToCaret();
                }));
            }

            try
            {
                using (Microsoft.Win32.RegistryKey regBNPXEDelayedAutoStart = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNPXE"))
                {

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // Present values are stored as text; an absent value is stored as "0", meaning
                    // no delayed start.
                    if (regBNPXEDelayedAutoStart.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_BNPXEDelayedAutoStart = regBNPXEDelayedAutoStart.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_BNPXEDelayedAutoStart = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                // Opened separately from the DelayedAutoStart block so that its failure does not
                // stop this one.
                using (Microsoft.Win32.RegistryKey regBNPXEsvcInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNPXE"))
                {
                    if (regBNPXEsvcInfo != null)
                    {
                        // If either value is absent, ToString throws into the catch; the using block
                        // still closes the key.
                        GlobalServicesClass.g_BNPXELogonAs = regBNPXEsvcInfo.GetValue("ObjectName").ToString();
                        // Stored as text in the same form as the BOOTP start type, for example "3"
                        // for manual.
                        GlobalServicesClass.g_BNPXEstartType = regBNPXEsvcInfo.GetValue("Start").ToString();

                        // The display name logged here comes from the service-controller step at
                        // the top of this handler.
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_BNPXEsvcDisplayName.ToString());

                        regBNPXEsvcInfo.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same three-block collection for the BNAbs service, writing the g_BNAbs fields; each
        /// block's failure is traced and does not stop the later blocks.
        /// </summary>
        private void bgwGetPVSRamdiskServerDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace stkTrace = new StackTrace(true);
            try
            {
                // Reading DisplayName throws if BNAbs is not installed, which leads to the status
                // message in the catch.
                using (ServiceController s = new ServiceController("BNAbs"))
                {

                    GlobalServicesClass.g_BNAbssvcDisplayName = s.DisplayName.ToString();
                    GlobalServicesClass.g_BNAbssvcName = s.ServiceName.ToString();
                    GlobalServicesClass.g_BNAbssvcStatus = s.Status.ToString();

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_BNAbssvcDisplayName.ToString());

                }
            }
            catch
            {
                // Shown through Invoke on the form's thread; the g_BNAbs service fields keep their
                // earlier values.
                this.Invoke(new MethodInvoker(() =>
                {
                    string msg = "The Obrotro Provisioning Server ABS service was not found in this server." + Environment.NewLine;
                    msg = msg + "If this windows server has Obrotro PVS software installed then Please request the user to Sign-out of this system and try running this tool again." + Environment.NewLine;
                    msg = msg + "This request is made due to Windowsl User Account Profile corruption in this server." + Environment.NewLine;
                    rtbStatus.AppendText(msg);
                    rtbStatus.ScrollToCaret();
                }));
            }

            try
            {
                using (Microsoft.Win32.RegistryKey regBNAbsDelayedAutoStart = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNAbs"))
                {

                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // Present values are stored as text; an absent value becomes "0", meaning no
                    // delayed start.
                    if (regBNAbsDelayedAutoStart.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_BNAbsDelayedAutoStart = regBNAbsDelayedAutoStart.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_BNAbsDelayedAutoStart = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                // Opened separately from the DelayedAutoStart block; a missing key skips both
                // assignments without an exception.
                using (Microsoft.Win32.RegistryKey regBNAbsSvcInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BNAbs"))
                {
                    if (regBNAbsSvcInfo != null)
                    {
                        // If either value is absent, ToString throws into the catch; the using block
                        // still closes the key.
                        GlobalServicesClass.g_BNAbsLogonAs = regBNAbsSvcInfo.GetValue("ObjectName").ToString();
                        // Start type as text, in the same numeric form as the other two services.
                        GlobalServicesClass.g_BNAbsstartType = regBNAbsSvcInfo.GetValue("Start").ToString();

                        // Logs the display name saved by the service-controller step at the top of
                        // this handler.
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_BNAbssvcDisplayName.ToString());

                        regBNAbsSvcInfo.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The trace records the exception; the logon and start-type fields keep whatever
                // values they held before this block.
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + stkTrace.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }
        #endregion
    }
}
