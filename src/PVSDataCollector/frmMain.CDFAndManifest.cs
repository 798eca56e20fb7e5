/*
 * Runs the later stages of a diagnostic collection as chains of BackgroundWorker handlers, where
 * each RunWorkerCompleted handler starts the next worker. The main chain is: CDF gathering, CDF
 * copy, ConfigWizard logs, .config files, PVSVersion.csv, a copy of the program's own trace,
 * Manifest.xml, and finally bgwCompressFiles. Two short chains write AllWinServices.csv and
 * Processes.csv. The steps share state only through the static properties of the two nested
 * classes. g_destPath is the key one: several steps overwrite it and later steps read it, so the
 * chain order matters. IsExist picks the output root for every step. The #define keeps the Trace
 * calls compiled, since Trace methods depend on that symbol.
 */
#define TRACE
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Net;
using System.Xml; 
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Net.NetworkInformation;
using ServiceProcess = System.ServiceProcess;
using Environment = System.Environment;
using System.Security;
using Obrotro.Common.HelperClasses;


namespace PVSDataCollector
{
	public partial class frmMain : Form
	{
		#region GlobalSystemInfoClass
		/// <summary>
		/// Holds run-wide values in static fields behind static properties, so every worker thread
		/// reads and writes the same values; the empty constructor adds nothing, since no member
		/// belongs to an instance. Each string starts as "" rather than null, so the path
		/// concatenations and ToString calls in the workers don't throw before a value has been
		/// assigned.
		/// </summary>
		private class GlobalSystemInfoClass
		{
			private static string p_PVSDataCollectorTraceFileName		= "";
			private static string p_PVSDataCollectorTraceFilePathandName = "";
			private static string p_pvsVersion							= "";
			private static Boolean p_CollectCDF							= false;
			private static string p_IsCDFMIns							= ""; // determines if CDFCollector exe is installed
			private static string p_systemDrive							= "";
			private static string p_hostName							= "";
			private static string p_netstatRptName						= "";
			private static string p_RunningProcessesRptName				= "";
			private static string p_SysInfoRptName						= "";
			private static string p_PVSDBInfoRptName					= "";
			private static string p_computerSystemId = "";
			private static string p_manufacturer = "";
			private static string p_model = "";
			private static string p_operatingSystem = "";
			private static string p_OSBuildNumber = "";
			private static string p_OSArchitecture = "";
			private static string p_domain = "";
			private static string p_computerName = "";
			private static string p_primaryOwnerName = "";
			private static string p_OSLanguage = "";
			private static string p_OSServicePackMajorVersion = "";
			private static string p_OSServicePackMinorVersion = "";
			private static string p_CPUArchitecture = "";
			private static string p_CPUClockSpeed = "";
			private static string p_CPUDeviceID = "";
			private static string p_CPUName = "";
			private static string p_CPUNumberOfCores = "";
			private static string p_CPUNumberOfLogicalProcessors = "";
			private static string p_BIOSVersion = "";
			
			
			/// <summary>
			/// the name of the program trace file
			/// </summary>
			public static string g_PVSDataCollectorTraceFileName
			{
				get { return p_PVSDataCollectorTraceFileName; }
				set { p_PVSDataCollectorTraceFileName = value; }
			}
			
			/// <summary>
			/// the path and the name of the program trace file
			/// </summary>
			public static string g_PVSDataCollectorTraceFilePathandName
			{
				get { return p_PVSDataCollectorTraceFilePathandName; }
				set { p_PVSDataCollectorTraceFilePathandName = value; }
			}
			
			/// <summary>
			/// the pvs version
			/// </summary>
			public static string g_pvsVersion
			{
				get { return p_pvsVersion; }
				set { p_pvsVersion = value; }
			}
			
			public static Boolean g_CollectCDF
			{
				get { return p_CollectCDF; }
				set { p_CollectCDF = value; }
			}
			
			/// <summary>
			/// Compared as text. "1" runs the CDF stop, zip and start steps, the trace copy, and
			/// marks the manifest with cdf_trace True. "0" writes the NotInstalled status row. Any
			/// other value, including the initial "", makes both CDF workers skip their work, and
			/// the manifest reports None/False.
			/// </summary>
			public static string g_IsCDFMIns
			{
				get { return p_IsCDFMIns; }
				set { p_IsCDFMIns = value; }
			}
			/// <summary>
			/// Joined directly with paths that begin with a backslash, so the value is expected
			/// without a trailing one: "C:" gives C:\ObrotroDiagnostics\data\PVS-&lt;host&gt;.
			/// </summary>
			public static string g_systemDrive
			{
				get { return p_systemDrive; }
				set { p_systemDrive = value; }
			}
			
			/// <summary>
			/// Names the per-host output folder. It is appended after "PVS-" under the diagnostics
			/// root when IsExist is true, or used alone beside the executable otherwise.
			/// </summary>
			public static string g_hostName
			{
				get { return p_hostName; }
				set { p_hostName = value; }
			}
			public static string g_netstatRptName
			{
				get { return p_netstatRptName; }
				set { p_netstatRptName = value; }
			}
			/// <summary>
			/// Set by bgwGetRunningProcesses to the full path of the Processes.csv it writes, in
			/// either output root.
			/// </summary>
			public static string g_RunningProcessesRptName
			{
				get { return p_RunningProcessesRptName; }
				set { p_RunningProcessesRptName = value; }
			}
			
			public static string g_SysInfoRptName
			{
				get { return p_SysInfoRptName; }
				set { p_SysInfoRptName = value; }
			}
			public static string g_PVSDBInfoRptName
			{
				get { return p_PVSDBInfoRptName; }
				set { p_PVSDBInfoRptName = value; }
			}
			public static string g_computerSystemId
			{
				get { return p_computerSystemId; }
				set { p_computerSystemId = value; }
			}
			public static string g_manufacturer
			{
				get { return p_manufacturer; }
				set { p_manufacturer = value; }
			}
			public static string g_model
			{
				get { return p_model; }
				set { p_model = value; }
			}
			public static string g_operatingSystem
			{
				get { return p_operatingSystem; }
				set { p_operatingSystem = value; }
			}
			public static string g_OSBuildNumber
			{
				get { return p_OSBuildNumber; }
				set { p_OSBuildNumber = value; }
			}
			public static string g_OSArchitecture
			{
				get { return p_OSArchitecture; }
				set { p_OSArchitecture = value; }
			}
			public static string g_domain
			{
				get { return p_domain; }
				set { p_domain = value; }
			}
			public static string g_computerName
			{
				get { return p_computerName; }
				set { p_computerName = value; }
			}
			public static string g_primaryOwnerName
			{
				get { return p_primaryOwnerName; }
				set { p_primaryOwnerName = value; }
			}
			public static string g_OSLanguage
			{
				get { return p_OSLanguage; }
				set { p_OSLanguage = value; }
			}
			public static string g_OSServicePackMajorVersion
			{
				get { return p_OSServicePackMajorVersion; }
				set { p_OSServicePackMajorVersion = value; }
			}
			public static string g_OSServicePackMinorVersion
			{
				get { return p_OSServicePackMinorVersion; }
				set { p_OSServicePackMinorVersion = value; }
			}
			public static string g_CPUArchitecture
			{
				get { return p_CPUArchitecture; }
				set { p_CPUArchitecture = value; }
			}
			public static string g_CPUClockSpeed
			{
				get { return p_CPUClockSpeed; }
				set { p_CPUClockSpeed = value; }
			}
			public static string g_CPUDeviceID
			{
				get { return p_CPUDeviceID; }
				set { p_CPUDeviceID = value; }
			}
			public static string g_CPUName
			{
				get { return p_CPUName; }
				set { p_CPUName = value; }
			}
			public static string g_CPUNumberOfCores
			{
				get { return p_CPUNumberOfCores; }
				set { p_CPUNumberOfCores = value; }
			}
			public static string g_CPUNumberOfLogicalProcessors
			{
				get { return p_CPUNumberOfLogicalProcessors; }
				set { p_CPUNumberOfLogicalProcessors = value; }
			}
			public static string g_BIOSVersion
			{
				get { return p_BIOSVersion; }
				set { p_BIOSVersion = value; }
			}
			
			public GlobalSystemInfoClass()
			{
			}
		}
		#endregion
		#region GlobalServicesClass
		private partial class GlobalServicesClass
		{
			/// <summary>
			/// bgwCopyMiscFiles copies the *.config files found directly in this folder, not its
			/// subfolders, into PVSConfigs.
			/// </summary>
			public static string g_ProvisioningServerTargetDir
			{
				get { return p_ProvisioningServerTargetDir; }
				set { p_ProvisioningServerTargetDir = value; }
			}
			public static string g_PVSLogPath
			{
				get { return p_PVSLogPath; }
				set { p_PVSLogPath = value; }
			}
			public static string g_PVSLogConfigPath
			{
				get { return p_PVSLogConfigPath; }
				set { p_PVSLogConfigPath = value; }
			}
			
			/// <summary>
			/// CDFMONITOR.EXE is appended to this value with no separator, so it must end in a
			/// backslash. bgwCopyCDFTraces also searches the same folder tree for the newest .zip.
			/// </summary>
			public static string g_CDFMonitorPath
			{
				get { return p_CDFMonitorPath; }
				set { p_CDFMonitorPath = value; }
			}
			
			/// <summary>
			/// Set by bgwGetConfigWizLogs to a ProgramData folder that ends in a backslash, before
			/// its ConfigWizard.* files are listed.
			/// </summary>
			public static string g_ConfigWizLogPath
			{
				get { return p_ConfigWizLogPath; }
				set { p_ConfigWizLogPath = value; }
			}
			public static string g_AdditionalConfigFilesPath
			{
				get { return p_AdditionalConfigFilesPath; }
				set { p_AdditionalConfigFilesPath = value; }
			}
			public static string g_BNAbspath
			{
				get { return p_BNAbspath; }
				set { p_BNAbspath = value; }
			}
			/// <summary>
			/// Every worker here sets this to "" before combining. Path.Combine with an empty
			/// second part returns the first part unchanged, so g_destFile then equals g_destPath.
			/// </summary>
			public static string g_fileName
			{
				get { return p_fileName; }
				set { p_fileName = value; }
			}
			/// <summary>
			/// Rewritten as the chain runs. It becomes the CDF folder with a trailing backslash in
			/// bgwCopyCDFTraces (CDF installed), the PVSConfigs folder with a trailing backslash in
			/// bgwCopyMiscFiles, and the collection root without one in bgwCopyNETTraceFile. Code
			/// that appends a file name directly relies on the trailing backslash.
			/// </summary>
			public static string g_destPath
			{
				get { return p_destPath; }
				set { p_destPath = value; }
			}
		}
		#endregion
		//Call the CDF Monitor and collect .etl files
		#region bgwCDFMonGather
		void bgwCDFMonGather_DoWork(object sender, DoWorkEventArgs e)
		{
            // Collect Diagnostics (CDF) /ETL only if CDFMonitor.exe is installed.
			StackTrace st = new StackTrace(true);
			// Frame 0 of a StackTrace created inside this method is the method itself, so each log
			// line reads: timestamp, tab, method signature, tab, message. The other workers log
			// the same way.
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Collecting CDFMonitor Output: .etl files.");

			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Running CDFMonitor.exe /stopservice");
			if (GlobalSystemInfoClass.g_IsCDFMIns == "1") //CDFCollector exe is installed
				{
				ProcessStartInfo cdfmonitor_proc_01=new ProcessStartInfo();
				cdfmonitor_proc_01.FileName=GlobalServicesClass.g_CDFMonitorPath + "CDFMONITOR.EXE";
				cdfmonitor_proc_01.Arguments="/stopservice";
				
				try
				{
					// The service is stopped only if it is running. A failed stop is reported in
					// red but does not end the sequence, and any exception from the query or the
					// stop is swallowed, so the zip and restart still run.
					if (ServiceHelper.IsServiceRunning(GlobalServicesClass.g_CDFMonitorsvcName))
					{
						if (!ServiceHelper.StartStopService(GlobalServicesClass.g_CDFMonitorsvcName, false))
						{
							Invoke((MethodInvoker)delegate
							{
								rtbStatus.ScrollToCaret ();
								// Setting SelectionColor before AppendText colours the appended
								// text red. Switching back to White afterwards keeps later status
								// messages in the normal colour.
								rtbStatus.SelectionColor = Color.Red;
								rtbStatus.AppendText("CDFMonitor service did not stop....." + Environment.NewLine);
								rtbStatus.ScrollToCaret ();
								rtbStatus.SelectionColor = Color.White;
							});
						}
					}
                }
				catch
				{}
                
				Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Running CDFMonitor.exe /zip");
				// Runs CDFMONITOR.EXE /zip and blocks this worker thread until it exits. This
				// ensures the zip run is over before the restart, and before bgwCopyCDFTraces
				// (started when this worker completes) picks the newest .zip under
				// g_CDFMonitorPath.
				ProcessStartInfo cdfmonitor_proc2=new ProcessStartInfo();
				cdfmonitor_proc2.FileName=GlobalServicesClass.g_CDFMonitorPath + "CDFMONITOR.EXE";
				cdfmonitor_proc2.Arguments="/zip";
				try
				{
					// Any exception from launching or waiting is swallowed here, so the restart
					// step below still runs.
					using (System.Diagnostics.Process cdfmonitor_proccmd2 = System.Diagnostics.Process.Start(cdfmonitor_proc2))
					{
						cdfmonitor_proccmd2.WaitForExit();
					}
				}
				catch
				{}
				
				ProcessStartInfo cdfmonitor_proc3=new ProcessStartInfo();
				
				Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Running CDFMonitor.exe /startservice");
				cdfmonitor_proc3.FileName=GlobalServicesClass.g_CDFMonitorPath + "CDFMONITOR.EXE";
				cdfmonitor_proc3.Arguments="/startservice";
				try
				{
					using (System.Diagnostics.Process cdfmonitor_proccmd3 = System.Diagnostics.Process.Start(cdfmonitor_proc3))
					{
						cdfmonitor_proccmd3.WaitForExit();
					}
				}
				catch
				{}
				// Checks the service named "CDFMonitor" only after the /startservice run has
				// exited.
				ServiceController service = new ServiceController();
				service.ServiceName = "CDFMonitor";
				// Only the Stopped state triggers a wait, bounded like ServiceHelper's start wait
				// at ten minutes; a service still not running then is reported in the status box.
				if (service.Status == ServiceProcess.ServiceControllerStatus.Stopped)
				{
					System.Windows.Forms.MessageBox.Show("CDFMonitor Service is " + service.Status.ToString() + ". Waiting for the service to start.");
					try
					{
						service.WaitForStatus(ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromMinutes(10.0));
						System.Windows.Forms.MessageBox.Show(string.Format("The CDFMonitor Service status is now set to {0}.",service.Status.ToString()));
					}
					catch (InvalidOperationException )
					{}
					catch (ServiceProcess.TimeoutException)
					{
						Invoke((MethodInvoker)delegate
						{
							rtbStatus.SelectionColor = Color.Red;
							rtbStatus.AppendText("CDFMonitor service did not start....." + Environment.NewLine);
							rtbStatus.ScrollToCaret ();
							rtbStatus.SelectionColor = Color.White;
						});
					}
				}
			}
		}
		#region GetFiles
		/// <summary>
		/// Searches the folder and all its subfolders for .zip files and returns the most recently
		/// written one, or null if there are none. Each subfolder contributes its own newest file
		/// (or null), which is merged with the top-level zips; null sorts as DateTime.MinValue, so
		/// it comes first only when no file exists. Example: a.zip at the top written on day 1 and
		/// sub\b.zip written on day 2 returns b.zip.
		/// </summary>
		public static System.IO.FileInfo GetNewestFile(System.IO.DirectoryInfo directory)
		{
			const string SearchPattern = "*.zip";
			
            return directory.GetFiles(SearchPattern)
                .Union(directory.GetDirectories().Select(d => GetNewestFile(d)))
                .OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime)).FirstOrDefault();
		}
		
		#endregion
		
		/// <summary>
		/// Runs only after DoWork has returned, so the stop, zip and start steps are all finished
		/// before any traces are copied.
		/// </summary>
		void bgwCDFMonGather_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgwCopyCDFTraces.RunWorkerAsync();
		}
        #endregion
		
        //Copy CDF traces
        #region bgwCopyCDFTraces

        void bgwCopyCDFTraces_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace st = new StackTrace(true);
			if (GlobalSystemInfoClass.g_IsCDFMIns == "0")
			{
				if (IsExist)
				{ 
                    // Writes a header row and one data row, "0,NotInstalled", replacing any
                    // earlier file. This branch doesn't create the PVS-<host> folder, so that
                    // folder must already exist.
                    using (StreamWriter CDFMStatus = new StreamWriter(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\" + "CDFMonitorStatus.csv"))
                    {
                        //Create notinstalled file
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Writing CDFMonitorStatus.csv file. Status = 0");
                        CDFMStatus.WriteLine("IsCDFMonitorInstalled" + "," + "CDFMonitorSvcStatus");
                        CDFMStatus.WriteLine(GlobalSystemInfoClass.g_IsCDFMIns.ToString() + "," + "NotInstalled");
                    }
				}
				else
				{ 
					string directoryPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);			
                    // The same status file, written in the <host> folder beside the executable
                    // when IsExist is false.
                    using (StreamWriter CDFMStatus = new StreamWriter(directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\" + "CDFMonitorStatus.csv"))
                    {
                        //Create notinstalled file
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Writing CDFMonitorStatus.csv file. Status = 0");
                        CDFMStatus.WriteLine("IsCDFMonitorInstalled" + "," + "CDFMonitorSvcStatus");
                        CDFMStatus.WriteLine(GlobalSystemInfoClass.g_IsCDFMIns.ToString() + "," + "NotInstalled");
                    }
				}
			}
			
			if (GlobalSystemInfoClass.g_IsCDFMIns == "1")
			{ 
           		FileInfo newestFile;   
				
				if (IsExist)
				{ 
					// CreateDirectory also creates the PVS-<host> parent that the status file
					// below is written into. It does nothing if the folder already exists.
					Directory.CreateDirectory(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\CDF");
					GlobalServicesClass.g_fileName = "";
					// Ends in a backslash so that the copy below, and bgwGetConfigWizLogs after
					// it, can append a file name directly.
					GlobalServicesClass.g_destPath = GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\CDF\";
					GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalServicesClass.g_fileName);

                    using (StreamWriter CDFMStatus = new StreamWriter(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\" + "CDFMonitorStatus.csv"))
                    {
                        //Create installed file
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Writing CDFMonitorStatus.csv file. Status = 1");
                        CDFMStatus.WriteLine("IsCDFMonitorInstalled" + "," + "CDFMonitorSvcStatus");
                        // The data row pairs "1" with the service status text, giving for example
                        // "1,Running".
                        CDFMStatus.WriteLine(GlobalSystemInfoClass.g_IsCDFMIns.ToString() + "," + GlobalServicesClass.g_CDFMonitorsvcStatus.ToString());
                    }

				}
				else
				{ 
					string directoryPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
					Directory.CreateDirectory(directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\CDF");
					GlobalServicesClass.g_fileName = "";
					GlobalServicesClass.g_destPath = directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\CDF\";
					GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalServicesClass.g_fileName);

                    using (StreamWriter CDFMStatus = new StreamWriter(directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\" + "CDFMonitorStatus.csv"))
                    {
                        //Create installed file 
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Writing CDFMonitorStatus.csv file. Status = 1");
                        CDFMStatus.WriteLine("IsCDFMonitorInstalled" + "," + "CDFMonitorSvcStatus");
                        CDFMStatus.WriteLine(GlobalSystemInfoClass.g_IsCDFMIns.ToString() + "," + GlobalServicesClass.g_CDFMonitorsvcStatus.ToString());
                    }
				}
				
				var directory = new DirectoryInfo(GlobalServicesClass.g_CDFMonitorPath);
				// Searches the whole CDFMonitor folder tree; a null result means no .zip exists,
				// and the copy below is skipped.
				newestFile = GetNewestFile (directory);

				Invoke((MethodInvoker)delegate
				{ 
					rtbStatus.ScrollToCaret ();
					rtbStatus.AppendText("CDFMonitor output saved to " + GlobalServicesClass.g_destPath + "..." + Environment.NewLine);
					rtbStatus.ScrollToCaret ();
				});
				// The newest archive may sit in a subfolder, so it is copied from its full path.
				// When no .zip exists, there is nothing to copy.
				if (newestFile != null)
					File.Copy(newestFile.FullName, GlobalServicesClass.g_destPath  + "\\" + newestFile.Name, true);
			}
        }															
        #endregion
        
		void bgwCopyCDFTraces_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgwGetConfigWizLogs.RunWorkerAsync();
		}

		#region GetConfigWizLogs
	    void bgwGetConfigWizLogs_DoWork(object sender, DoWorkEventArgs e)
	    {
	    	StackTrace st = new StackTrace(true);
			
			// Ends in a backslash. The copy below adds another one, which Windows paths tolerate.
			GlobalServicesClass.g_ConfigWizLogPath = GlobalSystemInfoClass.g_systemDrive + @"\ProgramData\Obrotro\Provisioning Services\";
			GlobalServicesClass.g_fileName = "";

			Invoke((MethodInvoker)delegate
			{ 
				rtbStatus.ScrollToCaret ();
				rtbStatus.AppendText("Copying ConfigWizard Log files..." + Environment.NewLine);
			});
			
			DirectoryInfo dirInfo = new DirectoryInfo (GlobalServicesClass.g_ConfigWizLogPath);
			FileInfo[] cwzlogFiles = null;
			try
			{
				// Matches ConfigWizard with any extension, in this folder only. A missing or
				// unreadable folder throws and is handled below.
				cwzlogFiles = dirInfo.GetFiles("ConfigWizard.*");
			}
			catch (System.Exception ex)
			{
				// After this, cwzlogFiles stays null and the copy loop is skipped.
				MessageBox.Show("exception attempting to access ConfigWizard Log file: " + ex.Message);
				Invoke((MethodInvoker)delegate
				{ 
					rtbStatus.ScrollToCaret ();
					rtbStatus.AppendText("exception attempting to access ConfigWizard Log files" + Environment.NewLine);
				});
			}

            //   if there are any config log files, copy them to the destination directory 
            if (cwzlogFiles != null)
            {
                foreach (FileInfo cwzlogFile in cwzlogFiles)
                {
                    // Copies into g_destPath as bgwCopyCDFTraces left it, which is the CDF folder
                    // when CDF is installed; this worker does not set g_destPath itself.
                    File.Copy(GlobalServicesClass.g_ConfigWizLogPath + "\\" + cwzlogFile.Name, GlobalServicesClass.g_destPath + cwzlogFile.Name);
                }
            }
        }
        #endregion
        
		void bgwGetConfigWizLogs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgwCopyMiscFiles.RunWorkerAsync();
		}
		
        //Copy Misc Files
		#region CopyMiscFiles
		void bgwCopyMiscFiles_DoWork(object sender, DoWorkEventArgs e)
		{
			StackTrace st = new StackTrace(true);
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Copying Miscellaneous Files.");
			
			if (IsExist) {
				// Also creates the PVS-<host> parent, which bgwCreatePVSVerFile and the later
				// steps write into.
				Directory.CreateDirectory(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\PVSConfigs");

				GlobalServicesClass.g_AdditionalConfigFilesPath = GlobalSystemInfoClass.g_systemDrive + @"\ProgramData\Obrotro\Provisioning Services\";
				GlobalServicesClass.g_fileName = "";
				// Combining a path that ends in a backslash with "" keeps the backslash, so
				// g_destPath + "x.config" gives ...\PVSConfigs\x.config.
				GlobalServicesClass.g_destPath = System.IO.Path.Combine(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + @"\PVSConfigs\",GlobalServicesClass.g_fileName);
				GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalServicesClass.g_fileName);
			} else  {
				string directoryPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
				Directory.CreateDirectory(directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\PVSConfigs");
				
				GlobalServicesClass.g_AdditionalConfigFilesPath = GlobalSystemInfoClass.g_systemDrive + @"\ProgramData\Obrotro\Provisioning Services\";
				GlobalServicesClass.g_fileName = "";
				GlobalServicesClass.g_destPath = System.IO.Path.Combine(directoryPath + @"\" + GlobalSystemInfoClass.g_hostName.ToString() + @"\PVSConfigs\",GlobalServicesClass.g_fileName);
				GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalServicesClass.g_fileName);
			}
			
			Invoke((MethodInvoker)delegate
			{ 
				rtbStatus.ScrollToCaret ();
				rtbStatus.AppendText("Copying ConfigWizard Log files..." + Environment.NewLine);
			});
			
			DirectoryInfo dirInfo = new DirectoryInfo (GlobalServicesClass.g_AdditionalConfigFilesPath);
			// Only .config files directly in the ProgramData folder are copied. A failed copy,
			// such as one whose target already exists, is swallowed so the remaining files still
			// copy.
			FileInfo[] configFiles = dirInfo.GetFiles("*.config");
			foreach (FileInfo configFile in configFiles)
			{
				try
				{
					File.Copy(configFile.DirectoryName  + "\\" + configFile.Name, GlobalServicesClass.g_destPath + configFile.Name);
				}
				catch
				{}
			}
			
			DirectoryInfo dirInfo2 = new DirectoryInfo (GlobalServicesClass.g_ProvisioningServerTargetDir);
			// The same copy, applied to the .config files at the top level of the install folder.
			FileInfo[] installDirConfigFiles = dirInfo2.GetFiles("*.config");
			foreach (FileInfo installDirConfigFile in installDirConfigFiles)
			{
				try
				{
					File.Copy(GlobalServicesClass.g_ProvisioningServerTargetDir   + "\\" + installDirConfigFile.Name, GlobalServicesClass.g_destPath + installDirConfigFile.Name);
				}
				catch
				{}
			} 
		}

		void bgwCopyMiscFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgwCreatePVSVerFile.RunWorkerAsync();
		}
		#endregion

        //Create PVS Info File
        #region bgwCreatePVSVerFile

        void bgwCreatePVSVerFile_DoWork(object sender, DoWorkEventArgs e)
        {
			string directoryPath;
			// The folder exists by now, because bgwCopyMiscFiles, earlier in the chain, creates
			// PVSConfigs beneath it in either root.
			if (IsExist)
				directoryPath = GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString();
			else
				directoryPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\" + GlobalSystemInfoClass.g_hostName.ToString();

			// A one-column CSV: the header "PVSVersion" followed by the version string, replacing
			// any earlier file.
			using (StreamWriter pvsVersionFile = new StreamWriter(directoryPath + @"\PVSVersion.csv"))
			{
				pvsVersionFile.WriteLine("PVSVersion");
				pvsVersionFile.WriteLine(GlobalSystemInfoClass.g_pvsVersion.ToString());
			}
        }


        void bgwCreatePVSVerFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // PVSVersion.csv is written, so the chain goes on to the trace copy.
            bgwCopyNETTraceFile.RunWorkerAsync();
        }
        #endregion
        
		#region bgwCopyNETTraceFile
		
		void bgwCopyNETTraceFile_DoWork(object sender, DoWorkEventArgs e)
		{
			StackTrace st = new StackTrace(true);
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Copying .NET Trace file before compressing files...");

			if (IsExist) {
    			// The collection root, without a trailing backslash; Path.Combine adds the
    			// separator before the trace file name.
    			GlobalServicesClass.g_destPath =  GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName.ToString();
    			GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalSystemInfoClass.g_PVSDataCollectorTraceFileName);
    			
    			// Copies the program's own trace, which its listener holds open, overwriting any
    			// earlier copy, so the bundle includes everything logged up to this point.
    			CopySharedFile(GlobalSystemInfoClass.g_PVSDataCollectorTraceFilePathandName, GlobalServicesClass.g_destFile);
			} else {
				string directoryPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
    			// bgwCreateManifest reads this value when IsExist is false, so Manifest.xml lands
    			// in this same folder.
    			GlobalServicesClass.g_destPath =  directoryPath +@"\" + GlobalSystemInfoClass.g_hostName.ToString();
    			GlobalServicesClass.g_destFile = System.IO.Path.Combine(GlobalServicesClass.g_destPath,GlobalSystemInfoClass.g_PVSDataCollectorTraceFileName);
    			
    			CopySharedFile(GlobalSystemInfoClass.g_PVSDataCollectorTraceFilePathandName, GlobalServicesClass.g_destFile);
			}

			// Logged here, before the manifest worker starts, so the message refers to the next
			// step in the chain.
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t" + st.GetFrame(0).GetMethod().ToString()+"\t" + "Creating Manifest.xml.");
			
		}

		void bgwCopyNETTraceFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgwCreateManifest.RunWorkerAsync();
		}
		#endregion
        
        //Create Manifest
		#region bgwCreateManifest
		void bgwCreateManifest_DoWork(object sender, DoWorkEventArgs e)
		{
			XmlWriter writer;
			// When IsExist is true, the root path is built again. Otherwise g_destPath is reused,
			// which depends on bgwCopyNETTraceFile having just set it to the <host> folder.
			if (IsExist)
				writer = XmlWriter.Create(GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName + "\\Manifest.xml");
			else
				writer = XmlWriter.Create(GlobalServicesClass.g_destPath + "\\Manifest.xml");
			
			writer.WriteStartDocument();

            writer.WriteStartElement("PVSDataToolsCaptureInfo");
            writer.WriteElementString("PVSDataToolsVersion", System.Windows.Forms.Application.ProductVersion.ToString());
            writer.WriteElementString("PVSDataToolsUser", System.Environment.UserName);
            // Resolves "localhost" through DNS and records the host name returned.
            writer.WriteElementString("PVSDataToolsServer", System.Net.Dns.GetHostEntry("localhost").HostName.ToString());
            writer.WriteElementString("UUID", "");
            writer.WriteElementString("Product", "PVS");
            writer.WriteElementString("ProductVersion", GlobalSystemInfoClass.g_pvsVersion.ToString());
            // The quoted separators and letters are written literally, so the output looks like
            // yyyy-MM-ddTHH:mm:ss.fffZ in UTC whatever the current culture.
            writer.WriteElementString("UTCDate", DateTime.UtcNow.ToString ("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
            // Local time. Quoting '/' and ':' stops the culture's own date and time separators
            // from replacing them.
            writer.WriteElementString("Date", System.DateTime.Now.ToString ("MM'/'dd'/'yyyy' 'HH':'mm':'ss"));
            writer.WriteStartElement("Computer");
			// Only "1" marks CDF as collected; every other value writes None/False.
			if (GlobalSystemInfoClass.g_IsCDFMIns == "1")
				{
				writer.WriteAttributeString("cdf_modules", "All");
				writer.WriteAttributeString("cdf_trace", "True");
				}
			else
				{
				writer.WriteAttributeString("cdf_modules", "None");
				writer.WriteAttributeString("cdf_trace", "False");
				}
			writer.WriteAttributeString("Local", "True");
			writer.WriteAttributeString("Version", GlobalSystemInfoClass.g_pvsVersion.ToString());
			writer.WriteAttributeString("Role", "PVS Server");
			writer.WriteAttributeString("Name", Environment.MachineName);
		
			// Closes Computer. WriteEndDocument then closes the root element, and Close flushes
			// the file to disk.
			writer.WriteEndElement();

            writer.WriteEndDocument();

            writer.Close(); 
		}
		
		
		void bgwCreateManifest_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// RunWorkerCompleted only fires after the manifest file is closed; compression starts
			// once the status line has been posted.
			Invoke((MethodInvoker)delegate
			{ 
				rtbStatus.ScrollToCaret ();
				rtbStatus.AppendText("Compressing files..." + Environment.NewLine);
				rtbStatus.ScrollToCaret ();
			});			
			bgwCompressFiles.RunWorkerAsync();
		}
        #endregion
        
		
		#region bgwGetAllSVCS
		void bgwGetAllSVCS_DoWork(object sender, DoWorkEventArgs e)
		{
			Invoke((MethodInvoker)delegate
			{ 
				rtbStatus.ScrollToCaret ();
				rtbStatus.AppendText("Collecting all Windows Services information..." + Environment.NewLine);
				rtbStatus.ScrollToCaret ();
			});
			
			
			ServiceController[] scServices;
			// GetServices lists this machine's services, not its device drivers. Each becomes a
			// DisplayName,Status row, for example "<display name>,Running", and false on the
			// writer below replaces any earlier file.
			scServices = ServiceController.GetServices();
			// The file goes into the collection folder that IsExist chooses, and replaces any file
			// from an earlier run.
			string allServicesFolder = IsExist ? GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName : Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) +@"\" + GlobalSystemInfoClass.g_hostName;
			using (System.IO.StreamWriter file = new System.IO.StreamWriter(allServicesFolder +"\\" + "AllWinServices.csv", false))
			{
				file.Write ("Name,Status" + Environment.NewLine);
				foreach (ServiceController scTemp in scServices)
					file.Write (scTemp.DisplayName + "," + scTemp.Status + Environment.NewLine);

				file.Close();
			}
		}
		void bgwGetAllSVCS_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The services list is written before the boot-service detail worker starts.
			bgwGetPVSBootPServiceDetail.RunWorkerAsync();
		}
		#endregion
		
		#region bgwGetRunningProcesses
		void bgwGetRunningProcesses_DoWork(object sender, DoWorkEventArgs e)
		{
       		//Collect running processes
                StackTrace st = new StackTrace(true);
				
				// Reads the process list once before writing; a process that exits before its row
				// is written is left out. StreamWriter overwrites the file from any earlier run.
				if (IsExist)
				{    
					// Stored as a full path in the shared property so the report location is known
					// outside this method.
					GlobalSystemInfoClass.g_RunningProcessesRptName = GlobalSystemInfoClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + GlobalSystemInfoClass.g_hostName +@"\"+"Processes.csv";
                
					Process[] processlist = Process.GetProcesses();
					using (StreamWriter file = new StreamWriter(GlobalSystemInfoClass.g_RunningProcessesRptName))
					{
						Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Collecting Process Information.");
						// Each row holds name, process id and the Responding flag, for example
						// "<name>,1234,True".
						file.WriteLine("Name" + "," + "ID"+ "," + "IsResponding");
						
						foreach(Process process in processlist)
						{
							// Responding is only meaningful for processes that have a main window.
							// Reading it for a process that has already exited throws, and that
							// row is skipped.
							try
							{
								file.WriteLine(process.ProcessName + "," + process.Id + "," + process.Responding);
							}
							catch (InvalidOperationException)
							{}
						}
					}
				} else {
					GlobalSystemInfoClass.g_RunningProcessesRptName = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) +@"\" + GlobalSystemInfoClass.g_hostName +@"\"+"Processes.csv";
                
					Process[] processlist = Process.GetProcesses();
					using (StreamWriter file = new StreamWriter(GlobalSystemInfoClass.g_RunningProcessesRptName))
					{
						Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+"\t"+st.GetFrame(0).GetMethod().ToString()+"\t"+"Collecting Process Information.");
						file.WriteLine("Name" + "," + "ID"+ "," + "IsResponding");
						
						foreach(Process process in processlist)
						{
							try
							{
								file.WriteLine(process.ProcessName + "," + process.Id + "," + process.Responding);
							}
							catch (InvalidOperationException)
							{}
						}
					}
				}				
		}

                
		void bgwGetRunningProcesses_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Invoke((MethodInvoker)delegate
			{ 
				rtbStatus.AppendText("Writing Processes.csv..." + Environment.NewLine);
				rtbStatus.ScrollToCaret ();
				rtbStatus.AppendText("Collecting System Information..." + Environment.NewLine);
				rtbStatus.ScrollToCaret ();
			});
            
			// Once the process report is done, the status box is updated and then the system
			// information worker starts.
			bgwGetSysInfo.RunWorkerAsync();
		}
        #endregion
	}
}
