using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.ComponentModel;
using System.ServiceProcess;
using System.ServiceModel;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Core;
using System.Diagnostics;

namespace PVSDataCollector
{
    public partial class frmSOAPConn : Form
    {
        /// <summary>
        /// Holds the system drive for the whole process. It stays empty until GetSystemDrive stores
        /// the SystemDrive environment variable in it.
        /// </summary>
        class GlobalSysDriveClass
        {
            private static string p_systemDrive = "";

            public static String g_systemDrive
            {
                get
                {
                    return p_systemDrive;
                }
                set
                {
                    p_systemDrive = value;
                }
            }
        }

        /// <summary>
        /// This is a field initializer, so it runs once when the form is constructed. It uses
        /// whatever g_systemDrive holds at that moment, and it is not re-evaluated when the drive
        /// is set later.
        /// </summary>
        bool IsExist = Directory.Exists(GlobalSysDriveClass.g_systemDrive + @"\ObrotroDiagnostics");

        /// <summary>
        /// Scratch holder for one trimmed CSV line. Every table in bgwCSVCleanUp_DoWork overwrites
        /// it before writing, so it only carries data from one line to the next statement.
        /// </summary>
        class GlobalTrimmingClass
        {
            private static string p_TrimmedContent = "";

            public static String g_TrimmedContent
            {
                get
                {
                    return p_TrimmedContent;
                }
                set
                {
                    p_TrimmedContent = value;
                }
            }
        }

        /// <summary>
        /// Static, process-wide paths for each table. The *_tmp path is the raw dump written by
        /// bgwPVSConnect_DoWork. The plain path is the comma-trimmed CSV written by
        /// bgwCSVCleanUp_DoWork. Both workers rely on the same values, so these must be set before
        /// either worker reads them.
        /// </summary>
        class GlobalSOAPStringsClass
        {
            private static string p_addomain = "";
            private static string p_addomain_tmp = "";

            private static string p_collection = "";
            private static string p_collection_tmp = "";

            private static string p_deviceinfo = "";
            private static string p_deviceinfo_tmp = "";

            private static string p_devicestatus = "";
            private static string p_devicestatus_tmp = "";

            private static string p_diskinfo = "";
            private static string p_diskinfo_tmp = "";

            private static string p_diskInventory = "";
            private static string p_diskInventory_tmp = "";

            private static string p_disklocator = "";
            private static string p_disklocator_tmp = "";

            private static string p_farm = "";
            private static string p_farm_tmp = "";

            private static string p_server = "";
            private static string p_server_tmp = "";

            private static string p_serverinfo = "";
            private static string p_serverinfo_tmp = "";

            private static string p_site = "";
            private static string p_site_tmp = "";

            private static string p_siteview = "";
            private static string p_siteview_tmp = "";

            private static string p_store = "";
            private static string p_store_tmp = "";

            public static String g_addomain
            {
                get
                {
                    return p_addomain;
                }
                set
                {
                    p_addomain = value;
                }
            }

            public static String g_addomain_tmp
            {
                get
                {
                    return p_addomain_tmp;
                }
                set
                {
                    p_addomain_tmp = value;
                }
            }

            public static String g_collection
            {
                get
                {
                    return p_collection;
                }
                set
                {
                    p_collection = value;
                }
            }

            public static String g_collection_tmp
            {
                get
                {
                    return p_collection_tmp;
                }
                set
                {
                    p_collection_tmp = value;
                }
            }

            public static String g_deviceinfo
            {
                get
                {
                    return p_deviceinfo;
                }
                set
                {
                    p_deviceinfo = value;
                }
            }

            public static String g_deviceinfo_tmp
            {
                get
                {
                    return p_deviceinfo_tmp;
                }
                set
                {
                    p_deviceinfo_tmp = value;
                }
            }

            public static String g_devicestatus
            {
                get
                {
                    return p_devicestatus;
                }
                set
                {
                    p_devicestatus = value;
                }
            }
            public static String g_devicestatus_tmp
            {
                get
                {
                    return p_devicestatus_tmp;
                }
                set
                {
                    p_devicestatus_tmp = value;
                }
            }

            public static String g_diskinfo
            {
                get
                {
                    return p_diskinfo;
                }
                set
                {
                    p_diskinfo = value;
                }
            }
            public static String g_diskinfo_tmp
            {
                get
                {
                    return p_diskinfo_tmp;
                }
                set
                {
                    p_diskinfo_tmp = value;
                }
            }

            public static String g_diskInventory
            {
                get
                {
                    return p_diskInventory;
                }
                set
                {
                    p_diskInventory = value;
                }
            }

            public static String g_diskInventory_tmp
            {
                get
                {
                    return p_diskInventory_tmp;
                }
                set
                {
                    p_diskInventory_tmp = value;
                }
            }

            public static String g_disklocator
            {
                get
                {
                    return p_disklocator;
                }
                set
                {
                    p_disklocator = value;
                }
            }
            public static String g_disklocator_tmp
            {
                get
                {
                    return p_disklocator_tmp;
                }
                set
                {
                    p_disklocator_tmp = value;
                }
            }

            public static String g_farm
            {
                get
                {
                    return p_farm;
                }
                set
                {
                    p_farm = value;
                }
            }
            public static String g_farm_tmp
            {
                get
                {
                    return p_farm_tmp;
                }
                set
                {
                    p_farm_tmp = value;
                }
            }

            public static String g_server
            {
                get
                {
                    return p_server;
                }
                set
                {
                    p_server = value;
                }
            }
            public static String g_server_tmp
            {
                get
                {
                    return p_server_tmp;
                }
                set
                {
                    p_server_tmp = value;
                }
            }

            public static String g_serverinfo
            {
                get
                {
                    return p_serverinfo;
                }
                set
                {
                    p_serverinfo = value;
                }
            }
            public static String g_serverinfo_tmp
            {
                get
                {
                    return p_serverinfo_tmp;
                }
                set
                {
                    p_serverinfo_tmp = value;
                }
            }

            public static String g_site
            {
                get
                {
                    return p_site;
                }
                set
                {
                    p_site = value;
                }
            }
            public static String g_site_tmp
            {
                get
                {
                    return p_site_tmp;
                }
                set
                {
                    p_site_tmp = value;
                }
            }

            public static String g_siteview
            {
                get
                {
                    return p_siteview;
                }
                set
                {
                    p_siteview = value;
                }
            }
            public static String g_siteview_tmp
            {
                get
                {
                    return p_siteview_tmp;
                }
                set
                {
                    p_siteview_tmp = value;
                }
            }

            public static String g_store
            {
                get
                {
                    return p_store;
                }
                set
                {
                    p_store = value;
                }
            }

            public static String g_store_tmp
            {
                get
                {
                    return p_store_tmp;
                }
                set
                {
                    p_store_tmp = value;
                }
            }

        }

        /// <summary>
        /// The status label starts hidden. Only the activity indicator is shown when a connection
        /// begins.
        /// </summary>
        public frmSOAPConn()
        {
            GetSystemDrive();

            InitializeComponent();
            lblPVSConnStatus.Visible = false;
        }

        /// <summary>
        /// Stores the SystemDrive environment variable for later path building, for example "C:".
        /// The folder check in IsExist only sees this value if this runs before the form is
        /// constructed.
        /// </summary>
        void GetSystemDrive()
        {

            GlobalSysDriveClass.g_systemDrive = Environment.GetEnvironmentVariable("SystemDrive");

        }

        private void btnDBConnCancel_Click(object sender, EventArgs e)
        {
            //Close form and return to main page
            Close();
        }

        /// <summary>
        /// Like Cancel, the close box does not close the form under the workers while they run.
        /// </summary>
        private void frmSOAPConn_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = bgwPVSConnect.IsBusy || bgwCSVCleanUp.IsBusy;
        }

        /// <summary>
        /// Runs on a click of the Connect button, or Enter in a text box (the form's AcceptButton).
        /// The IsBusy check keeps a second click from starting the worker again while it runs, and
        /// Cancel is disabled until the form closes, so the form is not closed under the workers.
        /// </summary>
        private void btnPVSConn_Click(object sender, EventArgs e)
        {
            pbPVSConnActivityIndicator.Visible = true;


            if (!bgwPVSConnect.IsBusy)
            {
                btnDBConnCancel.Enabled = false;
                //Run PVS subroutie
                bgwPVSConnect.RunWorkerAsync();
            }


        }

        /// <summary>
        /// Runs on a background thread. Each table is fetched through the SOAP channel and written
        /// as a raw .tmp file. A header line comes from the first row's keys, and every field is
        /// followed by a comma. Example: rows {name=A, id=1} and {name=B, id=2} give "name,id,"
        /// then "A,1," then "B,2,". The last line has no line break after it.
        /// </summary>
        private void bgwPVSConnect_DoWork(object sender, DoWorkEventArgs e)
        {
            //Create a event trace that contains the stack frame  
            System.Diagnostics.StackTrace pvs_method = new System.Diagnostics.StackTrace(0, true);

            //Hide elements not used during SOAP Connection, and read the credentials on the form's thread
            string pvsAdmin = null, pvsPassword = null, pvsDomain = null;
            Invoke(new MethodInvoker(delegate { btnPVSConn.Enabled = false; tbPVSConnAdDomain.Enabled = false; tbPVSConnAdmin.Enabled = false; tbPVSConnPassword.Enabled = false;
                pvsAdmin = tbPVSConnAdmin.Text; pvsPassword = tbPVSConnPassword.Text; pvsDomain = tbPVSConnAdDomain.Text; }));

            //Create the directory under the ObrotroDiagnostics structure
            string PVSFileLocation = "";
            // The host name separates dumps per machine inside the output folder.
            String localMachine = System.Net.Dns.GetHostName().ToString();
            // If the diagnostics folder existed at construction time, output goes under it as
            // data\PVS-<host>\PVSData. Otherwise it goes next to the executable as <host>\PVSData.
            // Example: host SRV1 with executable in D:\Tool gives D:\Tool\SRV1\PVSData.
            if (IsExist == true)
            {
                PVSFileLocation = GlobalSysDriveClass.g_systemDrive + @"\ObrotroDiagnostics\data\PVS-" + localMachine + @"\PVSData";
            }

            else
            {

                //Set the path of the created CSV file direction (Local Directory)
                PVSFileLocation = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + localMachine + "\\PVSData";
            }

            // GetFrame(0) of a trace taken in this method names this method, so every log line
            // carries its origin.
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Creating PVSData Directory.");

            // CreateDirectory does nothing if the folder already exists. A failure is only logged,
            // and execution carries on with the same path.
            try
            {
                Directory.CreateDirectory(PVSFileLocation);
            }

            catch (Exception ec)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + PVSFileLocation + " failed to create error: " + ec.Message);
            }

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + PVSFileLocation + " created.");






            //Attempt to connect to PVS DB 
            IChannel pvs_proxy = null;
            try
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Connecting to PVS DB via SOAP.");
                // Connects to the local machine by host name, over TCP on the fixed port passed
                // here. It uses the three text boxes as user name, password and domain, as read
                // above.
                pvs_proxy = SoapChannel.connect(localMachine, 54321, ConnectProtocol.PROTOCOL_TCP, pvsAdmin, pvsPassword, pvsDomain);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Error connecting to PVS DB ." + ex);
            }
            // Without a channel no table can be read: the worker stops here, and its completion
            // reports the error.
            if (pvs_proxy == null)
            {
                throw new InvalidOperationException("Error connecting to PVS DB.");
            }
            //Initilaize variables
            int row_count = 0;
            //-------------------------------------------------------------------------------------

            //Create the file directory and assign string to variable
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Setting CSV file names.");

            // Final CSV paths, read later by bgwCSVCleanUp_DoWork. Changing a name here changes
            // the output file name.
            GlobalSOAPStringsClass.g_addomain = PVSFileLocation + @"\addomain.csv";
            GlobalSOAPStringsClass.g_collection = PVSFileLocation + @"\collection.csv";
            GlobalSOAPStringsClass.g_deviceinfo = PVSFileLocation + @"\deviceinfo.csv";
            GlobalSOAPStringsClass.g_devicestatus = PVSFileLocation + @"\devicestatus.csv";
            GlobalSOAPStringsClass.g_diskinfo = PVSFileLocation + @"\diskinfo.csv";
            GlobalSOAPStringsClass.g_disklocator = PVSFileLocation + @"\disklocator.csv";
            GlobalSOAPStringsClass.g_farm = PVSFileLocation + @"\farm.csv";
            GlobalSOAPStringsClass.g_server = PVSFileLocation + @"\server.csv";
            GlobalSOAPStringsClass.g_serverinfo = PVSFileLocation + @"\serverinfo.csv";
            GlobalSOAPStringsClass.g_site = PVSFileLocation + @"\site.csv";
            GlobalSOAPStringsClass.g_siteview = PVSFileLocation + @"\siteview.csv";
            GlobalSOAPStringsClass.g_store = PVSFileLocation + @"\store.csv";



            //Create TMP files that are dumped from SOAP CLI
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Setting TMP file names.");
            // Raw dump paths. bgwCSVCleanUp_DoWork reads each one that exists with File.ReadAllLines
            // and then deletes it; a table whose request failed has none.
            GlobalSOAPStringsClass.g_addomain_tmp = PVSFileLocation + @"\addomain.tmp";
            GlobalSOAPStringsClass.g_collection_tmp = PVSFileLocation + @"\collection.tmp";
            GlobalSOAPStringsClass.g_deviceinfo_tmp = PVSFileLocation + @"\deviceinfo.tmp";
            GlobalSOAPStringsClass.g_devicestatus_tmp = PVSFileLocation + @"\devicestatus.tmp";
            GlobalSOAPStringsClass.g_diskinfo_tmp = PVSFileLocation + @"\diskinfo.tmp";
            GlobalSOAPStringsClass.g_disklocator_tmp = PVSFileLocation + @"\disklocator.tmp";
            GlobalSOAPStringsClass.g_farm_tmp = PVSFileLocation + @"\farm.tmp";
            GlobalSOAPStringsClass.g_server_tmp = PVSFileLocation + @"\server.tmp";
            GlobalSOAPStringsClass.g_serverinfo_tmp = PVSFileLocation + @"\serverinfo.tmp";
            GlobalSOAPStringsClass.g_site_tmp = PVSFileLocation + @"\site.tmp";
            GlobalSOAPStringsClass.g_siteview_tmp = PVSFileLocation + @"\siteview.tmp";
            GlobalSOAPStringsClass.g_store_tmp = PVSFileLocation + @"\store.tmp";




            //-----------------------------
            //FARM
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn farmMapi = pvs_proxy.ExecuteGet("farm", null, null, true, null, out KeyValuePair<string, string>[][] farmResources);
            // A returnCode of 0 is the only case treated as success. In that case the rows are
            // written to the .tmp file.
            if (farmMapi.returnCode == 0)
            {
                // StreamWriter creates or overwrites the file, so an older dump of the same table
                // is replaced.
                using (StreamWriter farmFile = new StreamWriter(GlobalSOAPStringsClass.g_farm_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Farm Information and creating ." + GlobalSOAPStringsClass.g_farm_tmp.ToString());
                    // The columns come from the first row's keys only. Later rows are written in
                    // their own key order, so they line up under the header only if the server
                    // returns the same keys in the same order.
                    foreach (KeyValuePair<string, string>[] farmRow in farmResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            // Header line, written only while row_count is still 0.
                            foreach (KeyValuePair<string, string> columnHeader in farmRow)
                            {
                                farmFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        //Count number of rows that SOAP provides
                        row_count++;
                        // A line break is written before each data row, not after it. This ends
                        // the header line, and the file never ends with an empty line.
                        farmFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in farmRow)
                        {
                            //Write each row under the selected header information
                            farmFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    farmFile.Close();
                }
            }

            else
            {
                // Runs only when the farm call returned a non-zero code.
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //ADDOMAIN
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn addomainMapi = pvs_proxy.ExecuteGet("addomains", null, null, true, null, out KeyValuePair<string, string>[][] addomainResources);
            if (addomainMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line. Without the reset, row_count
                // would still be nonzero from the farm table and no header would be written.
                row_count = 0;
                using (StreamWriter addomainFile = new StreamWriter(GlobalSOAPStringsClass.g_addomain_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering AD Domain Information and creating ." + GlobalSOAPStringsClass.g_addomain_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] addomainRow in addomainResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            foreach (KeyValuePair<string, string> columnHeader in addomainRow)
                            {
                                addomainFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        //Count number of rows that SOAP provides
                        row_count++;
                        addomainFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in addomainRow)
                        {
                            //Write each row under the selected header information
                            addomainFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    addomainFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //COLLECTION
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn collectionMapi = pvs_proxy.ExecuteGet("collection", null, null, true, null, out KeyValuePair<string, string>[][] collectionResources);
            if (collectionMapi.returnCode == 0)
            {

                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter collectionFile = new StreamWriter(GlobalSOAPStringsClass.g_collection_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Collection information and creating ." + GlobalSOAPStringsClass.g_collection_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] collectionRow in collectionResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            foreach (KeyValuePair<string, string> columnHeader in collectionRow)
                            {
                                collectionFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        //Count number of rows that SOAP provides
                        row_count++;
                        collectionFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in collectionRow)
                        {
                            //Write each row under the selected header information
                            collectionFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    collectionFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }



            //-----------------------------
            //DEVICEINFO
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn deviceinfoMapi = pvs_proxy.ExecuteGet("deviceinfo", null, null, true, null, out KeyValuePair<string, string>[][] deviceinfoResources);
            if (deviceinfoMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter deviceinfoFile = new StreamWriter(GlobalSOAPStringsClass.g_deviceinfo_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Device Information and creating ." + GlobalSOAPStringsClass.g_deviceinfo_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] deviceinfoRow in deviceinfoResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            // From here on, row_count is only raised to 1 on the first row, not
                            // counted per row. Only its zero and nonzero state matters for the
                            // header.
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in deviceinfoRow)
                            {
                                deviceinfoFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        deviceinfoFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in deviceinfoRow)
                        {
                            //Write each row under the selected header information
                            deviceinfoFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    deviceinfoFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }


            //-----------------------------
            //DEVICESTATUS
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn devicestatusMapi = pvs_proxy.ExecuteGet("devicestatus", null, null, true, null, out KeyValuePair<string, string>[][] devicestatusResources);
            if (devicestatusMapi.returnCode == 0)
            {
                using (StreamWriter devicestatusFile = new StreamWriter(GlobalSOAPStringsClass.g_devicestatus_tmp))
                {

                    // The reset comes after the file is opened but before the first row, which is
                    // enough for the header check.
                    row_count = 0;
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Device Status Information and creating ." + GlobalSOAPStringsClass.g_devicestatus_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] devicestatusRow in devicestatusResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in devicestatusRow)
                            {
                                devicestatusFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        devicestatusFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in devicestatusRow)
                        {
                            //Write each row under the selected header information
                            devicestatusFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    devicestatusFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //DISKINFO
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn diskinfoMapi = pvs_proxy.ExecuteGet("diskinfo", null, null, true, null, out KeyValuePair<string, string>[][] diskinfoResources);
            if (diskinfoMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;

                using (StreamWriter diskinfoFile = new StreamWriter(GlobalSOAPStringsClass.g_diskinfo_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Disk Information and creating ." + GlobalSOAPStringsClass.g_diskinfo_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] diskinfoRow in diskinfoResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in diskinfoRow)
                            {
                                diskinfoFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        diskinfoFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in diskinfoRow)
                        {
                            //Write each row under the selected header information
                            diskinfoFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    diskinfoFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }



            //-----------------------------
            //DISKLOCATOR
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn disklocatorMapi = pvs_proxy.ExecuteGet("disklocator", null, null, true, null, out KeyValuePair<string, string>[][] disklocatorResources);
            if (disklocatorMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter disklocatorFile = new StreamWriter(GlobalSOAPStringsClass.g_disklocator_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Disk Locator Information and creating ." + GlobalSOAPStringsClass.g_disklocator_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] disklocatorRow in disklocatorResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in disklocatorRow)
                            {
                                disklocatorFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        disklocatorFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in disklocatorRow)
                        {
                            //Write each row under the selected header information
                            disklocatorFile.Write(Csv.Field(columnData.Value) + ",");
                        }

                    }
                    //Close file after SOAP variables are gathered
                    disklocatorFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }


            //-----------------------------
            //SERVER
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn serverMapi = pvs_proxy.ExecuteGet("server", null, null, true, null, out KeyValuePair<string, string>[][] serverResources);
            if (serverMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter serverFile = new StreamWriter(GlobalSOAPStringsClass.g_server_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Server Information and creating ." + GlobalSOAPStringsClass.g_server_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] serverRow in serverResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in serverRow)
                            {
                                serverFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        serverFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in serverRow)
                        {
                            //Write each row under the selected header information
                            serverFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    serverFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }


            //-----------------------------
            //SERVERINFO
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn serverinfoMapi = pvs_proxy.ExecuteGet("serverinfo", null, null, true, null, out KeyValuePair<string, string>[][] serverinfoResources);
            if (serverinfoMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter serverinfoFile = new StreamWriter(GlobalSOAPStringsClass.g_serverinfo_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variableserverinfo info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS ServerInfo nformation and creating ." + GlobalSOAPStringsClass.g_serverinfo_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] serverinfoRow in serverinfoResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in serverinfoRow)
                            {
                                serverinfoFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        serverinfoFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in serverinfoRow)
                        {
                            //Write each row under the selected header information
                            serverinfoFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    serverinfoFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //SITE
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn siteMapi = pvs_proxy.ExecuteGet("site", null, null, true, null, out KeyValuePair<string, string>[][] siteResources);
            if (siteMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter siteFile = new StreamWriter(GlobalSOAPStringsClass.g_site_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable site info is not written to a new line
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Site Information and creating ." + GlobalSOAPStringsClass.g_site_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] siteRow in siteResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in siteRow)
                            {
                                siteFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        siteFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in siteRow)
                        {
                            //Write each row under the selected header information
                            siteFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    siteFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //SITEVIEW
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn siteviewMapi = pvs_proxy.ExecuteGet("siteview", null, null, true, null, out KeyValuePair<string, string>[][] siteviewResources);
            if (siteviewMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line. In this table row_count counts
                // every row, as it does for farm, addomain and collection.
                row_count = 0;
                using (StreamWriter siteviewFile = new StreamWriter(GlobalSOAPStringsClass.g_siteview_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable siteview info is not written to a new ligne 
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS SiteView Information and creating ." + GlobalSOAPStringsClass.g_siteview_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] siteviewRow in siteviewResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            foreach (KeyValuePair<string, string> columnHeader in siteviewRow)
                            {
                                siteviewFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        //Count number of rows that SOAP provides
                        row_count++;
                        siteviewFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in siteviewRow)
                        {
                            //Write each row under the selected header information
                            siteviewFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    siteviewFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            //-----------------------------
            //STORE
            //-----------------------------
            //Dump SOAP data and pass data to StreamWriter and write to file provided
            SoapServer.MapiReturn storeMapi = pvs_proxy.ExecuteGet("store", null, null, true, null, out KeyValuePair<string, string>[][] storeResources);
            if (storeMapi.returnCode == 0)
            {
                // Reset so this table writes its own header line.
                row_count = 0;
                using (StreamWriter storeFile = new StreamWriter(GlobalSOAPStringsClass.g_store_tmp))
                {
                    //Get SOAP info and determine rows, add it to SOAP variable store info is not written to a new ligne 
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Gathering PVS Store Information and creating ." + GlobalSOAPStringsClass.g_store_tmp.ToString());
                    foreach (KeyValuePair<string, string>[] storeRow in storeResources)
                    {
                        //Construct headers based on variables selected by SOAP
                        if (row_count == 0)
                        {
                            row_count++;
                            foreach (KeyValuePair<string, string> columnHeader in storeRow)
                            {
                                storeFile.Write(columnHeader.Key.ToString() + ",");
                            }
                        }

                        storeFile.WriteLine();

                        foreach (KeyValuePair<string, string> columnData in storeRow)
                        {
                            //Write each row under the selected header information
                            storeFile.Write(Csv.Field(columnData.Value) + ",");
                        }


                    }
                    //Close file after SOAP variables are gathered
                    storeFile.Close();
                }
            }

            else
            {
                pvs_proxy.closeChannel();
            }

            // Final close after all twelve tables have been requested.
            pvs_proxy.closeChannel();


        }
        /// <summary>
        /// Cleanup starts only after the dump worker has finished, because it reads the .tmp files
        /// that the dump writes. It also starts when DoWork ended in an exception, which is
        /// reported first, so the tables written before the failure are kept.
        /// </summary>
        private void bgwPVSConnect_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + new System.Diagnostics.StackTrace(0, true).GetFrame(0).GetMethod().ToString() + "PVS data collection failed: " + e.Error);
                MessageBox.Show("PVS data collection failed: " + e.Error.Message, "PVS Connection");
            }

            // BackgroundWorker runs cleanup on another thread. The form closes only in its
            // completion handler.
            bgwCSVCleanUp.RunWorkerAsync();
        }

        /// <summary>
        /// For each table whose .tmp file was written, this reads the .tmp file and writes each line
        /// without its one trailing comma to the final .csv, then deletes the .tmp file. Example:
        /// "name,id," becomes "name,id", and ",x,," becomes ",x,". A table whose request failed has
        /// no .tmp file, and no .csv.
        /// </summary>
        private void bgwCSVCleanUp_DoWork(object sender, DoWorkEventArgs e)
        {
            //Create a event trace that contains the stack frame  
            System.Diagnostics.StackTrace pvs_method = new System.Diagnostics.StackTrace(0, true);

            //-----------------------------
            //FARM
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_farm_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_farm_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_farm.ToString());

                // The writer is closed explicitly below, before the .tmp file is deleted. An exception
                // in the loop would leave the writer open.
                StreamWriter farmTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_farm);
                // ReadAllLines loads the whole file into memory before the loop starts.
                foreach (string farmstr in File.ReadAllLines(GlobalSOAPStringsClass.g_farm_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = farmstr.EndsWith(",") ? farmstr.Remove(farmstr.Length - 1) : farmstr;

                    farmTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }
                // Closing flushes the trimmed CSV to disk before its source is deleted.
                farmTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_farm_tmp);
            }

            //-----------------------------
            //ADDOMAIN
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_addomain_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_addomain_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_addomain.ToString());

                // Same pattern as the farm table: trim each line into the .csv, close it, then delete
                // the .tmp file.
                StreamWriter addomainTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_addomain);
                foreach (string addomainstr in File.ReadAllLines(GlobalSOAPStringsClass.g_addomain_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = addomainstr.EndsWith(",") ? addomainstr.Remove(addomainstr.Length - 1) : addomainstr;

                    addomainTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                addomainTrimmedWriter.Close();
                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_addomain_tmp);
            }


            //-----------------------------
            //COLLECTION
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_collection_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_collection_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_collection.ToString());

                StreamWriter collectionTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_collection);
                foreach (string collectionstr in File.ReadAllLines(GlobalSOAPStringsClass.g_collection_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = collectionstr.EndsWith(",") ? collectionstr.Remove(collectionstr.Length - 1) : collectionstr;

                    collectionTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                collectionTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_collection_tmp);
            }
            //-----------------------------
            //DEVICEINFO
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_deviceinfo_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_deviceinfo_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_deviceinfo.ToString());

                StreamWriter deviceinfoTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_deviceinfo);
                foreach (string deviceinfostr in File.ReadAllLines(GlobalSOAPStringsClass.g_deviceinfo_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = deviceinfostr.EndsWith(",") ? deviceinfostr.Remove(deviceinfostr.Length - 1) : deviceinfostr;

                    deviceinfoTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                deviceinfoTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_deviceinfo_tmp);
            }

            //-----------------------------
            //DEVICESTATUS
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_devicestatus_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_devicestatus_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_devicestatus.ToString());

                StreamWriter devicestatusTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_devicestatus);
                foreach (string devicestatusstr in File.ReadAllLines(GlobalSOAPStringsClass.g_devicestatus_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = devicestatusstr.EndsWith(",") ? devicestatusstr.Remove(devicestatusstr.Length - 1) : devicestatusstr;

                    devicestatusTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                devicestatusTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_devicestatus_tmp);
            }

            //-----------------------------
            //DISKINFO
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_diskinfo_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_diskinfo_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_diskinfo.ToString());

                StreamWriter diskinfoTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_diskinfo);
                foreach (string diskinfostr in File.ReadAllLines(GlobalSOAPStringsClass.g_diskinfo_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = diskinfostr.EndsWith(",") ? diskinfostr.Remove(diskinfostr.Length - 1) : diskinfostr;

                    diskinfoTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                diskinfoTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_diskinfo_tmp);
            }

            //-----------------------------
            //DISKLOCATOR
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_disklocator_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_disklocator_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_disklocator.ToString());

                StreamWriter disklocatorTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_disklocator);
                foreach (string disklocatorstr in File.ReadAllLines(GlobalSOAPStringsClass.g_disklocator_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = disklocatorstr.EndsWith(",") ? disklocatorstr.Remove(disklocatorstr.Length - 1) : disklocatorstr;

                    disklocatorTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                disklocatorTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_disklocator_tmp);
            }

            //-----------------------------
            //SERVER
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_server_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_server_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_server.ToString());

                StreamWriter serverTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_server);
                foreach (string serverstr in File.ReadAllLines(GlobalSOAPStringsClass.g_server_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = serverstr.EndsWith(",") ? serverstr.Remove(serverstr.Length - 1) : serverstr;

                    serverTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                serverTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_server_tmp);
            }

            //-----------------------------
            //SERVERINFO
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_serverinfo_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_serverinfo_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_serverinfo.ToString());

                StreamWriter serverinfoTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_serverinfo);
                foreach (string serverinfostr in File.ReadAllLines(GlobalSOAPStringsClass.g_serverinfo_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = serverinfostr.EndsWith(",") ? serverinfostr.Remove(serverinfostr.Length - 1) : serverinfostr;

                    serverinfoTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                serverinfoTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_serverinfo_tmp);
            }

            //-----------------------------
            //SITE
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_site_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_site_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_site.ToString());

                StreamWriter siteTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_site);
                foreach (string sitestr in File.ReadAllLines(GlobalSOAPStringsClass.g_site_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = sitestr.EndsWith(",") ? sitestr.Remove(sitestr.Length - 1) : sitestr;

                    siteTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                siteTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_site_tmp);
            }

            //-----------------------------
            //SITEVIEW
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_siteview_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_siteview_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_siteview.ToString());

                StreamWriter siteviewTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_siteview);
                foreach (string siteviewstr in File.ReadAllLines(GlobalSOAPStringsClass.g_siteview_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = siteviewstr.EndsWith(",") ? siteviewstr.Remove(siteviewstr.Length - 1) : siteviewstr;

                    siteviewTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                siteviewTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_siteview_tmp);
            }

            //-----------------------------
            //STORE
            //-----------------------------
            if (File.Exists(GlobalSOAPStringsClass.g_store_tmp))
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Removing trailing commas from: " + GlobalSOAPStringsClass.g_store_tmp.ToString() + " and writing to: " + GlobalSOAPStringsClass.g_store.ToString());

                // The store table is the last one in the same trim, close and delete sequence.
                StreamWriter storeTrimmedWriter = new StreamWriter(GlobalSOAPStringsClass.g_store);
                foreach (string storestr in File.ReadAllLines(GlobalSOAPStringsClass.g_store_tmp))
                {
                    GlobalTrimmingClass.g_TrimmedContent = storestr.EndsWith(",") ? storestr.Remove(storestr.Length - 1) : storestr;

                    storeTrimmedWriter.WriteLine(GlobalTrimmingClass.g_TrimmedContent);

                }

                storeTrimmedWriter.Close();

                //Delete the original file
                File.Delete(GlobalSOAPStringsClass.g_store_tmp);
            }


        }

        /// <summary>
        /// Runs after cleanup has finished, reports a cleanup that failed, and closes the form. This
        /// ends the connect, dump and trim sequence.
        /// </summary>
        private void bgwCSVCleanUp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Invoke close method so that it works with properties
            Invoke(new MethodInvoker(delegate { 
                
                // The stack trace is taken inside the anonymous delegate, so the logged method
                // name is the delegate's generated method.
                System.Diagnostics.StackTrace pvs_method = new System.Diagnostics.StackTrace(0, true);
                if (e.Error != null)
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Writing the PVS data files failed: " + e.Error);
                    MessageBox.Show("Writing the PVS data files failed: " + e.Error.Message, "PVS Connection");
                }
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + pvs_method.GetFrame(0).GetMethod().ToString() + "Closing SOAP Connection."); 
            
                // Close runs inside the invoked delegate on the form's thread.
                Close(); }));
        }
    }
}
