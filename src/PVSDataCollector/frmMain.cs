/*
 * Builds and runs the main window of a data-collection tool: it creates the status box, buttons,
 * link label, pictures and a set of BackgroundWorker components, and wires each wired worker's
 * DoWork and RunWorkerCompleted events to its handler pair. The constructor hides the action
 * controls, resolves the system drive, then opens a timestamped trace log in the temp folder that
 * every Trace.WriteLine call in the program writes to. GetPVSVersion scans the registry's
 * uninstall entries for the installed product version and, when found, stores it, turns on CDF
 * collection for major version 7 or later, and records the StreamService folder, all in shared
 * static globals. Cancel closes the window, which ends the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Management; //WMI
using System.Security.Principal;
using System.ServiceProcess;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System.Net.Sockets;

using System.IO.Compression;

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        #region Designer
        /// <summary>
        /// Container for components that need disposal; the null check in Dispose lets it skip this
        /// when nothing was ever placed in it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RichTextBox rtbStatus;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox picBox1;
        private System.Windows.Forms.LinkLabel lnkLabelTaas;
        private System.Windows.Forms.PictureBox pbActivityIndicator;
        private System.ComponentModel.BackgroundWorker bgwStartJob;
        private System.ComponentModel.BackgroundWorker bgwGetHostName;
        private System.ComponentModel.BackgroundWorker bgwCreateOutputDir;
        private System.ComponentModel.BackgroundWorker bgwGetPVSDBInfo;
        private System.ComponentModel.BackgroundWorker bgwGetPVSBootPServiceDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSPXEServiceDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSRamdiskServerDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSSoapServerDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSStreamServiceDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSTFTPServiceDetail;
        private System.ComponentModel.BackgroundWorker bgwGetPVSTSBServiceDetail;
        private System.ComponentModel.BackgroundWorker bgwGetNetstat;
        private System.ComponentModel.BackgroundWorker bgwGetSysInfo;
        private System.ComponentModel.BackgroundWorker bgwGetEventLogs;
        private System.ComponentModel.BackgroundWorker bgwCompressFiles;
        private System.ComponentModel.BackgroundWorker bgwCleanup;
        private System.ComponentModel.BackgroundWorker bgwCopyPVSLogs;
        private System.ComponentModel.BackgroundWorker bgwCopyPVSLogConfigs;
        private System.ComponentModel.BackgroundWorker bgwActivityIndicator;
        private System.ComponentModel.BackgroundWorker bgwWriteSvcs2CSV;
        private System.ComponentModel.BackgroundWorker bgwGetCDFMonInfo;
        private System.ComponentModel.BackgroundWorker bgwCDFMonGather;
        private System.ComponentModel.BackgroundWorker bgwCopyCDFTraces;
        private System.ComponentModel.BackgroundWorker bgwGetConfigWizLogs;
        private System.ComponentModel.BackgroundWorker bgwCopyMiscFiles;
        private System.ComponentModel.BackgroundWorker bgwCheckDefaultCDFLogsDir;
        private System.ComponentModel.BackgroundWorker bgwCreatePVSVerFile;
        private System.ComponentModel.BackgroundWorker bgwCopyNETTraceFile;
        private System.ComponentModel.BackgroundWorker bgwCreateManifest;
        private System.ComponentModel.BackgroundWorker bgwGetAllSVCS;
        private System.ComponentModel.BackgroundWorker bgwGetRunningProcesses;
        private System.Windows.Forms.Label lblSSDisplayName;
        private System.Windows.Forms.Label lblSSsvcName;
        private System.Windows.Forms.Label lblStartType;
        private System.Windows.Forms.Label lblSSstatus;
        private System.Windows.Forms.Label lblSSDelayedAutoStart;
        private System.Windows.Forms.Label lblSSlogonAs;
        private System.Windows.Forms.Label lblStSDisplayName;
        private System.Windows.Forms.Label lblStSsvcName;
        private System.Windows.Forms.Label lblStSstartType;
        private System.Windows.Forms.Label lblStSstatus;
        private System.Windows.Forms.Label lblStSDelayedAutoStart;
        private System.Windows.Forms.Label lblStSlogonAs;
        private System.Windows.Forms.Label lblTFTPDisplayName;
        private System.Windows.Forms.Label lblTFTPsvcName;
        private System.Windows.Forms.Label lblTFTPstartType;
        private System.Windows.Forms.Label lblTFTPstatus;
        private System.Windows.Forms.Label lblTFTPDelayedAutoStart;
        private System.Windows.Forms.Label lblTFTPlogonAs;
        private System.Windows.Forms.Label lblPVSTSBDisplayName;
        private System.Windows.Forms.Label lblPVSTSBsvcName;
        private System.Windows.Forms.Label lblPVSTSBstartType;
        private System.Windows.Forms.Label lblPVSTSBstatus;
        private System.Windows.Forms.Label lblPVSTSBDelayedAutoStart;
        private System.Windows.Forms.Label lblPVSTSBlogonAs;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and worker, sets fixed positions and sizes, and hooks up events;
        /// BeginInit and SuspendLayout come before the property settings and EndInit and
        /// ResumeLayout after, so the form is laid out once with all values in place.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnCancel = new System.Windows.Forms.Button();
            this.rtbStatus = new System.Windows.Forms.RichTextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.lnkLabelTaas = new System.Windows.Forms.LinkLabel();
            this.pbActivityIndicator = new System.Windows.Forms.PictureBox();
            this.picBox1 = new System.Windows.Forms.PictureBox();
            this.bgwStartJob = new System.ComponentModel.BackgroundWorker();
            this.bgwGetHostName = new System.ComponentModel.BackgroundWorker();
            this.bgwCreateOutputDir = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSDBInfo = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSBootPServiceDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSPXEServiceDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSRamdiskServerDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSSoapServerDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSStreamServiceDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSTFTPServiceDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetPVSTSBServiceDetail = new System.ComponentModel.BackgroundWorker();
            this.bgwGetNetstat = new System.ComponentModel.BackgroundWorker();
            this.bgwGetSysInfo = new System.ComponentModel.BackgroundWorker();
            this.bgwGetEventLogs = new System.ComponentModel.BackgroundWorker();
            this.bgwCompressFiles = new System.ComponentModel.BackgroundWorker();
            this.bgwCleanup = new System.ComponentModel.BackgroundWorker();
            this.bgwCopyPVSLogs = new System.ComponentModel.BackgroundWorker();
            this.bgwCopyPVSLogConfigs = new System.ComponentModel.BackgroundWorker();
            this.bgwActivityIndicator = new System.ComponentModel.BackgroundWorker();
            this.bgwWriteSvcs2CSV = new System.ComponentModel.BackgroundWorker();
            this.bgwGetCDFMonInfo = new System.ComponentModel.BackgroundWorker();
            this.bgwCDFMonGather = new System.ComponentModel.BackgroundWorker();
            this.bgwCopyCDFTraces = new System.ComponentModel.BackgroundWorker();
            this.bgwGetConfigWizLogs = new System.ComponentModel.BackgroundWorker();
            this.bgwCopyMiscFiles = new System.ComponentModel.BackgroundWorker();
            this.bgwCheckDefaultCDFLogsDir = new System.ComponentModel.BackgroundWorker();
            this.bgwCreatePVSVerFile = new System.ComponentModel.BackgroundWorker();
            this.bgwCopyNETTraceFile = new System.ComponentModel.BackgroundWorker();
            this.bgwCreateManifest = new System.ComponentModel.BackgroundWorker();
            this.bgwGetAllSVCS = new System.ComponentModel.BackgroundWorker();
            this.bgwGetRunningProcesses = new System.ComponentModel.BackgroundWorker();
            this.lblSSDisplayName = new System.Windows.Forms.Label();
            this.lblSSsvcName = new System.Windows.Forms.Label();
            this.lblStartType = new System.Windows.Forms.Label();
            this.lblSSstatus = new System.Windows.Forms.Label();
            this.lblSSDelayedAutoStart = new System.Windows.Forms.Label();
            this.lblSSlogonAs = new System.Windows.Forms.Label();
            this.lblStSDisplayName = new System.Windows.Forms.Label();
            this.lblStSsvcName = new System.Windows.Forms.Label();
            this.lblStSstartType = new System.Windows.Forms.Label();
            this.lblStSstatus = new System.Windows.Forms.Label();
            this.lblStSDelayedAutoStart = new System.Windows.Forms.Label();
            this.lblStSlogonAs = new System.Windows.Forms.Label();
            this.lblTFTPDisplayName = new System.Windows.Forms.Label();
            this.lblTFTPsvcName = new System.Windows.Forms.Label();
            this.lblTFTPstartType = new System.Windows.Forms.Label();
            this.lblTFTPstatus = new System.Windows.Forms.Label();
            this.lblTFTPDelayedAutoStart = new System.Windows.Forms.Label();
            this.lblTFTPlogonAs = new System.Windows.Forms.Label();
            this.lblPVSTSBDisplayName = new System.Windows.Forms.Label();
            this.lblPVSTSBsvcName = new System.Windows.Forms.Label();
            this.lblPVSTSBstartType = new System.Windows.Forms.Label();
            this.lblPVSTSBstatus = new System.Windows.Forms.Label();
            this.lblPVSTSBDelayedAutoStart = new System.Windows.Forms.Label();
            this.lblPVSTSBlogonAs = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbActivityIndicator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(197, 180);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // rtbStatus
            // 
            this.rtbStatus.BackColor = System.Drawing.Color.Black;
            this.rtbStatus.ForeColor = System.Drawing.Color.White;
            this.rtbStatus.Location = new System.Drawing.Point(12, 26);
            this.rtbStatus.Name = "rtbStatus";
            this.rtbStatus.ReadOnly = true;
            this.rtbStatus.Size = new System.Drawing.Size(260, 146);
            this.rtbStatus.TabIndex = 2;
            this.rtbStatus.Text = "Click Start to collect data...";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(197, 181);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "Close";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lnkLabelTaas
            // 
            this.lnkLabelTaas.AutoSize = true;
            this.lnkLabelTaas.Location = new System.Drawing.Point(138, 204);
            this.lnkLabelTaas.Name = "lnkLabelTaas";
            this.lnkLabelTaas.Size = new System.Drawing.Size(105, 13);
            this.lnkLabelTaas.TabIndex = 6;
            this.lnkLabelTaas.TabStop = true;
            this.lnkLabelTaas.Text = "http://uploads.example";
            this.lnkLabelTaas.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLabelTaas_LinkClicked);
            // 
            // pbActivityIndicator
            // 
            this.pbActivityIndicator.Image = ((System.Drawing.Image)(resources.GetObject("pbActivityIndicator.Image")));
            this.pbActivityIndicator.Location = new System.Drawing.Point(250, 4);
            this.pbActivityIndicator.Name = "pbActivityIndicator";
            this.pbActivityIndicator.Size = new System.Drawing.Size(21, 16);
            this.pbActivityIndicator.TabIndex = 7;
            this.pbActivityIndicator.TabStop = false;
            // 
            // picBox1
            // 
            this.picBox1.Image = ((System.Drawing.Image)(resources.GetObject("picBox1.Image")));
            this.picBox1.Location = new System.Drawing.Point(4, 175);
            this.picBox1.Name = "picBox1";
            this.picBox1.Size = new System.Drawing.Size(106, 42);
            this.picBox1.TabIndex = 4;
            this.picBox1.TabStop = false;
            // 
            // background workers
            // 
            this.bgwGetHostName.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetHostName_DoWork);
            this.bgwGetHostName.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetHostName_RunWorkerCompleted);
            this.bgwCreateOutputDir.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCreateOutputDir_DoWork);
            this.bgwCreateOutputDir.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCreateOutputDir_RunWorkerCompleted);
            this.bgwGetPVSDBInfo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSDBInfo_DoWork);
            this.bgwGetPVSDBInfo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSDBInfo_RunWorkerCompleted);
            this.bgwGetPVSBootPServiceDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSBootPServiceDetail_DoWork);
            this.bgwGetPVSBootPServiceDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSBootPServiceDetail_RunWorkerCompleted);
            this.bgwGetPVSPXEServiceDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSPXEServiceDetail_DoWork);
            this.bgwGetPVSPXEServiceDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSPXEServiceDetail_RunWorkerCompleted);
            this.bgwGetPVSRamdiskServerDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSRamdiskServerDetail_DoWork);
            this.bgwGetPVSRamdiskServerDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSRamdiskServerDetail_RunWorkerCompleted);
            this.bgwGetPVSSoapServerDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSSoapServerDetail_DoWork);
            this.bgwGetPVSSoapServerDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSSoapServerDetail_RunWorkerCompleted);
            this.bgwGetPVSStreamServiceDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSStreamServiceDetail_DoWork);
            this.bgwGetPVSStreamServiceDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSStreamServiceDetail_RunWorkerCompleted);
            this.bgwGetPVSTFTPServiceDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSTFTPServiceDetail_DoWork);
            this.bgwGetPVSTFTPServiceDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSTFTPServiceDetail_RunWorkerCompleted);
            this.bgwGetPVSTSBServiceDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetPVSTSBServiceDetail_DoWork);
            this.bgwGetPVSTSBServiceDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetPVSTSBServiceDetail_RunWorkerCompleted);
            this.bgwGetNetstat.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetNetstat_DoWork);
            this.bgwGetNetstat.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetNetstat_RunWorkerCompleted);
            this.bgwGetSysInfo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetSysInfo_DoWork);
            this.bgwGetSysInfo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetSysInfo_RunWorkerCompleted);
            this.bgwGetEventLogs.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetEventLogs_DoWork);
            this.bgwGetEventLogs.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetEventLogs_RunWorkerCompleted);
            this.bgwCompressFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCompressFiles_DoWork);
            this.bgwCompressFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCompressFiles_RunWorkerCompleted);
            this.bgwCleanup.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCleanup_DoWork);
            this.bgwCleanup.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCleanup_RunWorkerCompleted);
            this.bgwCopyPVSLogs.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCopyPVSLogs_DoWork);
            this.bgwCopyPVSLogs.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCopyPVSLogs_RunWorkerCompleted);
            this.bgwCopyPVSLogConfigs.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCopyPVSLogConfigs_DoWork);
            this.bgwCopyPVSLogConfigs.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCopyPVSLogConfigs_RunWorkerCompleted);
            this.bgwActivityIndicator.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwActivityIndicator_DoWork);
            this.bgwActivityIndicator.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwActivityIndicator_RunWorkerCompleted);
            this.bgwWriteSvcs2CSV.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwWriteSvcs2CSV_DoWork);
            this.bgwWriteSvcs2CSV.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwWriteSvcs2CSV_RunWorkerCompleted);
            this.bgwGetCDFMonInfo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetCDFMonInfo_DoWork);
            this.bgwGetCDFMonInfo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetCDFMonInfo_RunWorkerCompleted);
            this.bgwCDFMonGather.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCDFMonGather_DoWork);
            this.bgwCDFMonGather.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCDFMonGather_RunWorkerCompleted);
            this.bgwCopyCDFTraces.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCopyCDFTraces_DoWork);
            this.bgwCopyCDFTraces.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCopyCDFTraces_RunWorkerCompleted);
            this.bgwGetConfigWizLogs.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetConfigWizLogs_DoWork);
            this.bgwGetConfigWizLogs.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetConfigWizLogs_RunWorkerCompleted);
            this.bgwCopyMiscFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCopyMiscFiles_DoWork);
            this.bgwCopyMiscFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCopyMiscFiles_RunWorkerCompleted);
            this.bgwCreatePVSVerFile.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCreatePVSVerFile_DoWork);
            this.bgwCreatePVSVerFile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCreatePVSVerFile_RunWorkerCompleted);
            this.bgwCopyNETTraceFile.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCopyNETTraceFile_DoWork);
            this.bgwCopyNETTraceFile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCopyNETTraceFile_RunWorkerCompleted);
            this.bgwCreateManifest.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCreateManifest_DoWork);
            this.bgwCreateManifest.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCreateManifest_RunWorkerCompleted);
            this.bgwGetAllSVCS.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetAllSVCS_DoWork);
            this.bgwGetAllSVCS.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetAllSVCS_RunWorkerCompleted);
            this.bgwGetRunningProcesses.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGetRunningProcesses_DoWork);
            this.bgwGetRunningProcesses.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGetRunningProcesses_RunWorkerCompleted);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 219);
            this.Controls.Add(this.pbActivityIndicator);
            this.Controls.Add(this.lnkLabelTaas);
            this.Controls.Add(this.picBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.rtbStatus);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PVS Data Collector";
            this.Load += new System.EventHandler(this.frmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbActivityIndicator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Global
        /// <summary>
        /// Field initializers run before the constructor body, so this check uses whatever
        /// g_systemDrive holds before GetSystemDrive is called in the constructor.
        /// </summary>
        bool IsExist = Directory.Exists(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics");
        #endregion

        #region Constructor
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread; Application.Run then
        /// pumps messages until this form closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }

        public frmMain()
        {
            InitializeComponent();
            // The activity indicator starts hidden and is shown only while work is running.
            pbActivityIndicator.Visible = false;

            //UI Elements
            lnkLabelTaas.Visible = false;
            // btnOK and btnCancel sit at almost the same spot, so hiding both here keeps either
            // from covering the other until one is made visible.
            btnOK.Visible = false;
            btnCancel.Visible = false;

            // Get System Drive
            GetSystemDrive();

            // The hhmmtt part uses a 12-hour clock plus AM/PM, so a run at 14:05 gives "0205PM" in
            // the file name.
            GlobalSystemInfoClass.g_PVSDataCollectorTraceFileName = String.Format("PVSDataCollector__{0:yyyyMMddhhmmtt}.log", DateTime.Now);
            string tempdir = Environment.ExpandEnvironmentVariables("%temp%");
            GlobalSystemInfoClass.g_PVSDataCollectorTraceFilePathandName = tempdir.ToString() + '\\' + GlobalSystemInfoClass.g_PVSDataCollectorTraceFileName;
            // Adding this listener sends every later Trace write in the program to the temp log
            // file; until Trace.AutoFlush is set in GetPVSVersion, lines may stay buffered.
            Trace.Listeners.Add(new TextWriterTraceListener(GlobalSystemInfoClass.g_PVSDataCollectorTraceFilePathandName.ToString()));
            // Frame 0 of this stack trace is the current method, whose signature is written into
            // each log line.
            StackTrace st = new StackTrace(true);

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + st.GetFrame(0).GetMethod().ToString() + '\t' + "Detecting if PVSDataCollector was executed from the Obrotro Diagnostics Toolkit (CDT).");
        }

        /// <summary>
        /// Detect the PVS Version
        /// </summary>
        private void GetPVSVersion()
        {
            StackTrace st = new StackTrace(true);
            // Cleared first so that, if no matching product is found, the version stays empty and
            // the CDF flag and target folder are left untouched.
            GlobalSystemInfoClass.g_pvsVersion = "";

            string pvsVersion = "";
            string[] regKeys = {"Obrotro Provisioning Services"};

            RegistryKey key64on64, key64;
            Trace.AutoFlush = true;
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + '\t' + st.GetFrame(0).GetMethod().ToString() +'\t' + "Checking PVS Version");

            // Registry.LocalMachine opens the registry view that matches the bitness of the
            // running process.
            key64 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            string[] names = key64.GetSubKeyNames();  
            foreach (string name in names)
            { 
                Console.WriteLine(name); 
                // Each subkey is disposed by the using block, including when the loop breaks
                // early.
                using (key64on64 = key64.OpenSubKey(name))
                {
                    if (key64on64 != null) {
                        // Convert.ToString turns a missing DisplayName into an empty string, so
                        // entries without one fall through without throwing.
                        string DisplayName = Convert.ToString(key64on64.GetValue("DisplayName"));
                        // The first uninstall entry whose DisplayName contains the product text
                        // wins, and the search stops there.
                        if (DisplayName.Contains(regKeys[0]))
                        {
                            pvsVersion = Convert.ToString(key64on64.GetValue("DisplayVersion"));
                            break;
                        }
                   }
                }
            }
            key64.Close();

            if (pvsVersion != "")
            {
                // The major version is the text before the first dot, e.g. "7.15.0" gives "7",
                // which converts to 7 and turns on CDF collection; "6.1" gives 6 and leaves the
                // flag unchanged.
                string majorVersion = pvsVersion.Substring(0, pvsVersion.IndexOf("."));
                int iVer = Convert.ToInt32(majorVersion);

                if (iVer >= 7)
                {
                    // The flag is only ever set to true here, never reset to false.
                    GlobalSystemInfoClass.g_CollectCDF = true;
                }

                GlobalSystemInfoClass.g_pvsVersion = pvsVersion;

                //Set target dir
                key64 = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\StreamService");
                // The target directory is the folder that holds the StreamService executable named
                // in ImagePath, which is quoted when the path holds spaces. It is only set when the
                // service key exists.
                if (key64 != null)
                {
                    // For example, an ImagePath of "C:\Program Files\X\StreamService.exe" in
                    // quotes becomes C:\Program Files\X once the quotes are trimmed and the file
                    // name is dropped.
                    GlobalServicesClass.g_ProvisioningServerTargetDir = Path.GetDirectoryName(Convert.ToString(key64.GetValue("ImagePath")).Trim('"'));
                    key64.Close();
                }
            }
            // Logs the version found, or an empty value when no matching product exists.
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + '\t' + st.GetFrame(0).GetMethod().ToString() + "\tPVS Version Check Complete version:" + GlobalSystemInfoClass.g_pvsVersion);
        }

        /// <summary>
        /// Button Click - Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing the only form makes Application.Run return, which ends the process.
            this.Close();
        }
        #endregion
    }
}
