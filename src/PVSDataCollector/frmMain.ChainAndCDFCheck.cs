/*
 * Chains the form's background workers into one collection run: each RunWorkerCompleted handler
 * posts status lines to rtbStatus through Invoke and then starts the next worker. Load checks the
 * registry for an install and then starts either the monitor-service check or the hostname step.
 * The run then goes through the hostname, output directory, logs, optional log configs, ports and
 * running processes, and later through system info, event logs and a per-service chain that fills
 * GlobalServicesClass fields before the services CSV is written. The g_CollectCDF flag picks the
 * branch at several handlers, and IsExist picks the output folder and whether the upload prompt is
 * shown. No handler reads e.Error, so the next worker starts even if the previous one failed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.ServiceModel;
using System.ServiceProcess;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Management;
using System.Linq.Expressions;
using Obrotro.Common.HelperClasses;

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Runs after the log-config copy, which happens only when g_CollectCDF is false. It starts
        /// the same netstat step that the CDF branch of bgwCopyPVSLogs_RunWorkerCompleted starts
        /// directly.
        /// </summary>
        private void bgwCopyPVSLogConfigs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Invoke runs the block on the form's thread and returns only after it has finished,
            // so the message is in the box before the next worker begins.
            Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Collecting Network Port Information..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }
            )
                );
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy, so each
            // worker in the chain must be started only once per run.
            bgwGetNetstat.RunWorkerAsync();
        }

        // Populate hostname and FQDN in bgwGetHostName Worker
        private void bgwGetHostName_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The hostname is set. The output directory path is built from it,
            // so the hostname step must run first.
            Invoke(new MethodInvoker(() =>
                                         {
                                             rtbStatus.AppendText("Creating Output Directory..." + Environment.NewLine);
                                             rtbStatus.ScrollToCaret();
                                         }
                                     )
                );
            // The directory worker must finish before any step that writes into the hostname-based
            // output folder, such as the services CSV writer below.
            bgwCreateOutputDir.RunWorkerAsync();
        }

        // Create OutputDir from bgwCreateOutputDir Worker
        private void bgwCreateOutputDir_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                // The log-collection message appears only on the non-CDF path, but bgwCopyPVSLogs
                // below starts on both paths.
                if (!GlobalSystemInfoClass.g_CollectCDF)
                { 
                    rtbStatus.AppendText("Collecting PVS Logs..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }
            }
            )
                );

            bgwCopyPVSLogs.RunWorkerAsync();
        }

        // Get PVS DB Info from Worker
        private void bgwGetPVSDBInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When g_CollectCDF is set, the database step leads to trace gathering; otherwise it
            // leads to bgwGetConfigWizLogs. Only one of the two is started.
            if (GlobalSystemInfoClass.g_CollectCDF)
            {
               Invoke(new MethodInvoker(() =>
                    {
                       rtbStatus.AppendText("Preparing CDF Traces..." + Environment.NewLine);
                       rtbStatus.ScrollToCaret();
                    }
                )
                );
                bgwCDFMonGather.RunWorkerAsync();
            }
            else
                bgwGetConfigWizLogs.RunWorkerAsync();
        }
        // Get PVSBootPServiceDetail from Worker
        private void bgwGetPVSBootPServiceDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The service workers read each PVS service one after another. The order here is the order
            // the globals are filled before PVSServices.csv is written.
            bgwGetPVSPXEServiceDetail.RunWorkerAsync();
        }

        // Get PVSPXEServiceDetail from Worker
        private void bgwGetPVSPXEServiceDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Each service-detail worker starts the next only from its own completion event, so no
            // two of them read services at the same time.
            bgwGetPVSRamdiskServerDetail.RunWorkerAsync();
        }

        // Get PVSRamdiskServerDetail from Worker
        private void bgwGetPVSRamdiskServerDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The order of this chain matches the row order in bgwWriteSvcs2CSV_DoWork only
            // partly; the writer reads each service's globals by name, so changing the order here
            // does not change the CSV rows.
            bgwGetPVSSoapServerDetail.RunWorkerAsync();
        }

        // GetPVSSoapServerDetail from Worker
        private void bgwGetPVSSoapServerDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bgwGetPVSStreamServiceDetail.RunWorkerAsync();
        }

        // GetPVSStreamServiceDetail from Worker
        private void bgwGetPVSStreamServiceDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Every link passes control on without checking whether its service was found, so a
            // missing service only leaves its globals unset.
            bgwGetPVSTFTPServiceDetail.RunWorkerAsync();
        }

        // GetPVSTFTPServiceDetail from Worker
        private void bgwGetPVSTFTPServiceDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bgwGetPVSTSBServiceDetail.RunWorkerAsync();
        }

        // GetPVSTSBServiceDetail from Worker
        private void bgwGetPVSTSBServiceDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This is the last link of the service chain, so every global the CSV writer reads has
            // been through its detail worker by this point.
            Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Writing PVSServices.csv..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }
            )
                );
            bgwWriteSvcs2CSV.RunWorkerAsync();
        }

        // Get Ports from netstat
        private void bgwGetNetstat_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both lines are posted together before bgwGetRunningProcesses starts, so the
            // system-information message shows while the process list is being gathered.
            Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Writing Ports.csv..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    rtbStatus.AppendText("Collecting System Information..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }
                )
                );
            bgwGetRunningProcesses.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after the system-information worker. It announces event logs and starts
        /// bgwGetEventLogs, whose handler leads into the service chain.
        /// </summary>
        private void bgwGetSysInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Writing SysInfo.csv..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
                rtbStatus.AppendText("Collecting Windows EventLogs..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }
            )
                );
            bgwGetEventLogs.RunWorkerAsync();
        }

        // GetEventLogs from Worker
        private void bgwGetEventLogs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Event logs are done. bgwGetAllSVCS starts the per-service detail chain that ends in
            // bgwWriteSvcs2CSV.
            Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Collecting PVS Service Information..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();
            }
            )
                );
            bgwGetAllSVCS.RunWorkerAsync();
        }

        // Compress Files
        private void bgwCompressFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Compression is done at this point. The cleanup worker follows, and its completion
            // handler closes out the run.
            Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText(Environment.NewLine + "Cleaning up working directory..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();

                }
                )
        );
            bgwCleanup.RunWorkerAsync();
        }
        /// <summary>
        /// This is the final handler of the run. It prints the closing messages and reverses the
        /// button and indicator changes that Load made when it started the run.
        /// </summary>
        private void bgwCleanup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Done" + Environment.NewLine);
                    rtbStatus.ScrollToCaret();

                    // Text appended after this point is green until SelectionColor is set back to
                    // white below, which sets the upload instructions apart.
                    rtbStatus.SelectionColor = Color.LightGreen;

                    //Prompt for TAAS Upload
                    rtbStatus.AppendText(Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    // When IsExist is true, both the upload lines and the link shown further down
                    // are skipped, so only the closing messages appear.
                    if (!IsExist)
                    {
                        // g_zipFileName is read through ToString, so it must be set earlier in the
                        // run; a null would throw a NullReferenceException inside Invoke.
                        rtbStatus.AppendText("**Please upload " + GlobalServicesClass.g_zipFileName.ToString() + " ");
                        rtbStatus.AppendText("using the hyperlink to TAAS below." + Environment.NewLine);
                        rtbStatus.AppendText("Please include the Service Request (SR) number provided by Obrotro Technical Support.**" + Environment.NewLine);
                    }
                    rtbStatus.AppendText(Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    rtbStatus.SelectionColor = Color.White;
                    rtbStatus.AppendText("Collection Complete!" + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    rtbStatus.AppendText("Goodbye!" + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    if (!IsExist)
                    {
                        lnkLabelTaas.Visible = true;
                    }
                    // Only OK is left usable, because Cancel is both hidden and disabled here.
                    btnCancel.Visible = false;
                    btnCancel.Enabled = false;
                    btnOK.Visible = true;
                    pbActivityIndicator.Visible = false;

                }
                          )
                );
        }

        // CopyPVSLogs
        private void bgwCopyPVSLogs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On the non-CDF path, the log-config copy runs next and its handler starts netstat.
            // On the CDF path, netstat starts here directly. Either way, bgwGetNetstat is started
            // exactly once.
            Invoke(new MethodInvoker(() =>
                {
                    if (!GlobalSystemInfoClass.g_CollectCDF)
                    {
                        rtbStatus.AppendText("Collecting PVS Log Config Files..." + Environment.NewLine);
                        rtbStatus.ScrollToCaret();
                    }
                }
                )
                );
            if (!GlobalSystemInfoClass.g_CollectCDF)
                bgwCopyPVSLogConfigs.RunWorkerAsync();
            else
            {
                Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Collecting Network Port Information..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }
                    )
                    );
                bgwGetNetstat.RunWorkerAsync();
            }
        }

        private void bgwActivityIndicator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Builds the services CSV from the GlobalServicesClass fields filled by the service-detail
        /// workers. Both branches write the same header and the same seven rows in the same order;
        /// they differ only in the target folder.
        /// </summary>
        private void bgwWriteSvcs2CSV_DoWork(object sender, DoWorkEventArgs e)
        {
            // Write Services to PVSServices.csv
            if (IsExist)
            {
            // When IsExist is true, the file goes under the system drive: with g_systemDrive "C:"
            // and host "PVS01", the path starts "C:\" and ends "\PVS-PVS01\PVSServices.csv".
            // StreamWriter overwrites an existing file and throws DirectoryNotFoundException if
            // the folder is missing.
            using (StreamWriter sw = new StreamWriter(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName + @"\PVSServices.csv"))
            {
                // Six columns. Each row below joins exactly six values with commas and no quoting,
                // so a value that contains a comma adds an extra column to that row.
                sw.WriteLine("DisplayName,ServiceName,Status,StartType,DelayedAutoStart,LogonAs");
                // Every field is read through ToString, so any of these globals that is still null
                // makes the write throw. The exception ends DoWork and reaches the completion
                // handler in e.Error.
                sw.WriteLine(GlobalServicesClass.g_BNBOOTPsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNBOOTPsvcName.ToString() + "," + GlobalServicesClass.g_BNBOOTPsvcStatus.ToString() + "," + GlobalServicesClass.g_BNBOOTPstartType.ToString() + "," + GlobalServicesClass.g_BNBOOTPDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNBOOTPLogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_BNPXEsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNPXEsvcName.ToString() + "," + GlobalServicesClass.g_BNPXEsvcStatus.ToString() + "," + GlobalServicesClass.g_BNPXEstartType.ToString() + "," + GlobalServicesClass.g_BNPXEDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNPXELogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_BNAbssvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNAbssvcName.ToString() + "," + GlobalServicesClass.g_BNAbssvcStatus.ToString() + "," + GlobalServicesClass.g_BNAbsstartType.ToString() + "," + GlobalServicesClass.g_BNAbsDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNAbsLogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_SSsvcDisplayName.ToString() + "," + GlobalServicesClass.g_SSsvcName.ToString() + "," + GlobalServicesClass.g_SSsvcStatus.ToString() + "," + GlobalServicesClass.g_SSstartType.ToString() + "," + GlobalServicesClass.g_SSDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_SSLogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_StSsvcDisplayName.ToString() + "," + GlobalServicesClass.g_StSsvcName.ToString() + "," + GlobalServicesClass.g_StSsvcStatus.ToString() + "," + GlobalServicesClass.g_StSstartType.ToString() + "," + GlobalServicesClass.g_StSDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_StSLogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_BNTFTPsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNTFTPsvcName.ToString() + "," + GlobalServicesClass.g_BNTFTPsvcStatus.ToString() + "," + GlobalServicesClass.g_BNTFTPstartType.ToString() + "," + GlobalServicesClass.g_BNTFTPDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNTFTPLogonAs.ToString());
                sw.WriteLine(GlobalServicesClass.g_PVSTSBsvcDisplayName.ToString() + "," + GlobalServicesClass.g_PVSTSBsvcName.ToString() +"," +GlobalServicesClass.g_PVSTSBsvcStatus.ToString() + "," + GlobalServicesClass.g_PVSTSBstartType.ToString() + "," + GlobalServicesClass.g_PVSTSBDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_PVSTSBLogonAs.ToString());
            }
                
        }
            else
            {
                // When IsExist is false, the file goes into a folder named only by the hostname,
                // next to the executable. For example, "D:\Tools\PVSDataCollector.exe" and host
                // "PVS01" give "D:\Tools\PVS01\PVSServices.csv".
                using (StreamWriter sw = new StreamWriter(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\" + GlobalSystemInfoClass.g_hostName + @"\PVSServices.csv"))
                {
                    sw.WriteLine("DisplayName,ServiceName,Status,StartType,DelayedAutoStart,LogonAs");
                    sw.WriteLine(GlobalServicesClass.g_BNBOOTPsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNBOOTPsvcName.ToString() + "," + GlobalServicesClass.g_BNBOOTPsvcStatus.ToString() + "," + GlobalServicesClass.g_BNBOOTPstartType.ToString() + "," + GlobalServicesClass.g_BNBOOTPDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNBOOTPLogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_BNPXEsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNPXEsvcName.ToString() + "," + GlobalServicesClass.g_BNPXEsvcStatus.ToString() + "," + GlobalServicesClass.g_BNPXEstartType.ToString() + "," + GlobalServicesClass.g_BNPXEDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNPXELogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_BNAbssvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNAbssvcName.ToString() + "," + GlobalServicesClass.g_BNAbssvcStatus.ToString() + "," + GlobalServicesClass.g_BNAbsstartType.ToString() + "," + GlobalServicesClass.g_BNAbsDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNAbsLogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_SSsvcDisplayName.ToString() + "," + GlobalServicesClass.g_SSsvcName.ToString() + "," + GlobalServicesClass.g_SSsvcStatus.ToString() + "," + GlobalServicesClass.g_SSstartType.ToString() + "," + GlobalServicesClass.g_SSDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_SSLogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_StSsvcDisplayName.ToString() + "," + GlobalServicesClass.g_StSsvcName.ToString() + "," + GlobalServicesClass.g_StSsvcStatus.ToString() + "," + GlobalServicesClass.g_StSstartType.ToString() + "," + GlobalServicesClass.g_StSDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_StSLogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_BNTFTPsvcDisplayName.ToString() + "," + GlobalServicesClass.g_BNTFTPsvcName.ToString() + "," + GlobalServicesClass.g_BNTFTPsvcStatus.ToString() + "," + GlobalServicesClass.g_BNTFTPstartType.ToString() + "," + GlobalServicesClass.g_BNTFTPDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_BNTFTPLogonAs.ToString());
                    sw.WriteLine(GlobalServicesClass.g_PVSTSBsvcDisplayName.ToString() + "," + GlobalServicesClass.g_PVSTSBsvcName.ToString() + "," + GlobalServicesClass.g_PVSTSBsvcStatus.ToString() + "," + GlobalServicesClass.g_PVSTSBstartType.ToString() + "," + GlobalServicesClass.g_PVSTSBDelayedAutoStart.ToString() + "," + GlobalServicesClass.g_PVSTSBLogonAs.ToString());
                }

            }

        }

        /// <summary>
        /// After the CSV is written, this hands on to bgwGetPVSDBInfo, whose handler then chooses
        /// between trace gathering and the config wizard logs.
        /// </summary>
        private void bgwWriteSvcs2CSV_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                rtbStatus.AppendText("Collection Complete!" + Environment.NewLine);
                rtbStatus.ScrollToCaret();
                rtbStatus.AppendText("Compressing files..." + Environment.NewLine);
                rtbStatus.ScrollToCaret();

            }
            )
                );
            bgwGetPVSDBInfo.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the whole run. It reports the version, checks the registry for an install and,
        /// only if one is found, starts the first worker. Otherwise no worker starts and only a red
        /// message is shown.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Setting Text to null empties the box, so the version line is the first line of the
            // log.
            rtbStatus.Text = null;

            rtbStatus.AppendText("PVSDataCollector v" + Application.ProductVersion + Environment.NewLine);
            rtbStatus.ScrollToCaret();

            // With skipFrames 0, frame 0 is this method, so the trace line names frmMain_Load.
            // Passing true asks for file and line details where symbols are available.
            StackTrace st = new StackTrace(0, true);
            // The entry is a sortable timestamp with milliseconds, then the method and the version
            // string, separated by tabs.
            Trace.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t" + "PVSDataCollector v" + Application.ProductVersion);

            //Check if PVS is installed
            RegistryKey pvsOK = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\ProvisioningServer", false);
            // The key is opened read-only and only its presence matters. It is closed right away
            // and none of its values are read here.
            if (pvsOK != null)
            {

              rtbStatus.AppendText("PVS Install Found...Ready!" + Environment.NewLine);
              pvsOK.Close();

              // GetPVSVersion must set g_pvsVersion before the next line, which calls ToString on
              // it.
              GetPVSVersion();
              rtbStatus.AppendText("PVS Version: " + GlobalSystemInfoClass.g_pvsVersion.ToString() + Environment.NewLine);
              pbActivityIndicator.Visible = true;
              btnOK.Visible = false;
              btnCancel.Visible = true;

              rtbStatus.AppendText("Starting..." + Environment.NewLine);
              rtbStatus.ScrollToCaret();
              // g_CollectCDF picks the first worker: either the monitor-service check, whose
              // completion starts bgwGetHostName, or bgwGetHostName directly. Both paths meet at
              // the hostname step.
              if (GlobalSystemInfoClass.g_CollectCDF)
              {
                  rtbStatus.AppendText("Checking CDFMonitor Service..." + Environment.NewLine);
                  rtbStatus.ScrollToCaret();
                  bgwGetCDFMonInfo.RunWorkerAsync();
              }
              else
                bgwGetHostName.RunWorkerAsync();
            }
            else
            {
              // The red color applies only to this one message and is reset to white right after
              // it.
              rtbStatus.SelectionColor = Color.Red;
              rtbStatus.AppendText(Environment.NewLine + "Obrotro Provisiong Services not detected. No data to collect.");
              rtbStatus.ScrollToCaret();
              rtbStatus.SelectionColor = Color.White;
            }
            
        }

        /// <summary>
        /// SystemDrive is normally a bare drive such as "C:" with no trailing backslash, which is
        /// why the path built from it adds a leading backslash. If the variable is missing, the
        /// field becomes null and concatenation treats it as empty.
        /// </summary>
        private void GetSystemDrive()
        {
            GlobalSystemInfoClass.g_systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
        }

        /// <summary>
        /// Reads the monitor service's install path from the registry and its state from a
        /// ServiceController, stores both in the globals, and then reports the state. All status
        /// output goes through Invoke because this runs on a worker thread.
        /// </summary>
        private void bgwGetCDFMonInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // OpenSubKey returns null when the service key does not exist. In that case
                // nothing is recorded and g_IsCDFMIns keeps its earlier value.
                using (RegistryKey CDFKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\CDFMonitor"))
                {
                    if (CDFKey != null)
                    {
                    
                        GlobalSystemInfoClass.g_IsCDFMIns = "1";
                        // GetValue returns null when ImagePath is missing, which makes ToString
                        // throw. The outer catch then reports the service as not installed.
                        GlobalServicesClass.g_CDFMonitorPath = CDFKey.GetValue("ImagePath").ToString();
                        // Keeps the part of ImagePath before the executable name, so
                        // "C:\Tools\CDFMonitor.exe" becomes "C:\Tools\". The match is
                        // case-sensitive. If the name is not found, IndexOf returns -1 and
                        // Substring throws ArgumentOutOfRangeException, which the catch handles.
                        GlobalServicesClass.g_CDFMonitorPath = GlobalServicesClass.g_CDFMonitorPath.Substring(0, GlobalServicesClass.g_CDFMonitorPath.IndexOf("CDFMonitor.exe"));
                        CDFKey.Close();
                    }
                }
                if (GlobalSystemInfoClass.g_CollectCDF)
                {
                    
                    Invoke(new MethodInvoker(() =>
                        {
                            rtbStatus.AppendText("Checking Status of CDFMonitor Service..." + Environment.NewLine);
                            rtbStatus.ScrollToCaret();
                        }
                                                )
                        );
                    GlobalServicesClass.g_CDFMonitorServiceName = "CDFMonitor";
                    // When ServiceHelper.CheckServiceExists returns false, the whole method
                    // returns here, so the status report in the second try block does not run
                    // either.
                    if (!ServiceHelper.CheckServiceExists(GlobalServicesClass.g_CDFMonitorServiceName))
                    {
                        Invoke(new MethodInvoker(() =>
                                                     {
                                                         rtbStatus.AppendText(
                                                             "CDFMonitor Service is not installed." +
                                                             Environment.NewLine);
                                                         rtbStatus.ScrollToCaret();
                                                     }
                                   )
                            );
                        return;
                    }
                    Invoke(new MethodInvoker(() =>
                    {
                        rtbStatus.AppendText("CDFMonitor Service is installed." + Environment.NewLine);
                        rtbStatus.ScrollToCaret();
                    }
                               )
                        );
                    // Creating the controller does not contact the service. DisplayName and Status
                    // query the service control manager when they are read, and any failure there
                    // goes to the catch below.
                    ServiceController CDFMonitorService = new ServiceController(GlobalServicesClass.g_CDFMonitorServiceName);
                    if (CDFMonitorService != null)
                    {
                        GlobalServicesClass.g_CDFMonitorsvcDisplayName = CDFMonitorService.DisplayName.ToString();
                        GlobalServicesClass.g_CDFMonitorsvcName = CDFMonitorService.ServiceName.ToString();
                        // Status.ToString gives enum names such as "Running" or "Stopped", which
                        // the second try block compares after lowercasing.
                        GlobalServicesClass.g_CDFMonitorsvcStatus = CDFMonitorService.Status.ToString();
                    }
                    else
                    {
                        Invoke(new MethodInvoker(() =>
                        {
                            rtbStatus.AppendText("CDFMonitor could not be found..." + Environment.NewLine);
                            rtbStatus.ScrollToCaret();
                        }
                            )
                            );
                        GlobalSystemInfoClass.g_IsCDFMIns = "0";
                    }
                }

            }
            catch
            {
                // Exceptions are reported only when g_CollectCDF is set. Otherwise they are
                // dropped silently and the method goes on to the status check.
                if (GlobalSystemInfoClass.g_CollectCDF)
                {
                    Invoke(new MethodInvoker(() =>
                                                 {
                                                     // g_IsCDFMIns is reset to "0" inside the UI block,
                                                     // so the flag changes only when Invoke runs it on
                                                     // the form's thread.
                                                     GlobalSystemInfoClass.g_IsCDFMIns = "0";
                                                     rtbStatus.SelectionColor = Color.Red;
                                                     rtbStatus.AppendText("Obrotro CDFMonitor Service Not Installed!" +
                                                                          Environment.NewLine);
                                                     rtbStatus.ScrollToCaret();
                                                     rtbStatus.AppendText(
                                                         "CDFMonitor Service is not installed therefore there are no traces to capture." +
                                                         Environment.NewLine);
                                                     // MessageBox.Show blocks inside Invoke, so this
                                                     // worker waits until the user closes the box before
                                                     // the status check runs.
                                                     MessageBox.Show(
                                                         "CDFMonitor is not installed. Please refer to http://support.vendor.example/article/ctx138698 - How to Enable Continuous CDF Tracing in Provisioning Services 7.0 or higher");
                                                     rtbStatus.AppendText(
                                                         "Please refer to http://support.vendor.example/article/ctx138698 - How to Enable Continuous CDF Tracing in Provisioning Services 7.0 or higher." +
                                                         Environment.NewLine);
                                                     rtbStatus.SelectionColor = Color.White;
                                                 }
                            )
                        );
                }
            }
            try
            {
                 // If the status was never set, ToLower throws NullReferenceException and the
                 // catch below runs. States other than stopped and running, such as a pending
                 // start, print nothing.
                 if (GlobalServicesClass.g_CDFMonitorsvcStatus.ToLower() == "stopped")
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        rtbStatus.ScrollToCaret();
                        rtbStatus.SelectionColor = Color.Red;
                        rtbStatus.AppendText("CDFMonitor Service is not running." + Environment.NewLine);
                        rtbStatus.ScrollToCaret();
                        rtbStatus.SelectionColor = Color.Yellow;
                        rtbStatus.AppendText("WARNING: Tracing may not have occurred." + Environment.NewLine);
                        rtbStatus.ScrollToCaret();
                        rtbStatus.SelectionColor = Color.White;
                    }
                               )
                        );
                }
                else if (GlobalServicesClass.g_CDFMonitorsvcStatus.ToLower() == "running")
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        rtbStatus.ScrollToCaret();
                        rtbStatus.SelectionColor = Color.Green;
                        rtbStatus.AppendText("CDFMonitor Service is running." + Environment.NewLine);
                        rtbStatus.ScrollToCaret();
                        rtbStatus.SelectionColor = Color.White;
                    }
                               )
                        );
                }
            }
            catch (Exception ex1)
            {
                // The exception message is shown only when the file named by the first
                // '|'-separated part of g_BNAbspath exists; otherwise the failure leaves nothing
                // in the log. An exception thrown inside this block propagates out of Invoke and
                // ends DoWork.
                Invoke(new MethodInvoker(() =>
                    {
                        if (File.Exists(GlobalServicesClass.g_BNAbspath.Split('|')[0]))
                        {
                            rtbStatus.SelectionColor = Color.Red;
                            rtbStatus.AppendText("**Could not retrieve Streaming Service info!**" + Environment.NewLine);
                            rtbStatus.AppendText("**" + ex1.Message + "**" + Environment.NewLine);
                        }
                    }
                          )
                            );
               
            }
        }

        /// <summary>
        /// Runs after the monitor-service check and joins the main chain at bgwGetHostName, the
        /// same step Load starts directly when g_CollectCDF is false.
        /// </summary>
        private void bgwGetCDFMonInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
                {
                    rtbStatus.AppendText("Getting CDFMonitor Info..." + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                }
                )
                );
            bgwGetHostName.RunWorkerAsync();
        }
    }
}
