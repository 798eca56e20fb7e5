/*
 * Collects diagnostics about four Windows services and the machine's open network ports, each as a
 * BackgroundWorker DoWork handler. The four service handlers have the same three independent
 * steps, each in its own try block. First a ServiceController reads the display name, service name
 * and status. Then the service's registry key under HKLM\SYSTEM\CurrentControlSet\services gives
 * DelayedAutoStart, and a second read gives ObjectName and Start. Results go into static
 * GlobalServicesClass fields for other code to read, and labels are filled on the UI thread when
 * the first step fails. The port handler writes a Ports.csv report and records its path in
 * GlobalSystemInfoClass.g_netstatRptName.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows.Forms;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Gathers the soapserver service details into the g_SS* fields of GlobalServicesClass. A
        /// failure in one step is caught locally, so the later steps still run and each field keeps
        /// whatever value it already had.
        /// </summary>
        private void bgwGetPVSSoapServerDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            // Built once and reused for every log line; GetFrame(0).GetMethod() is this handler
            // itself, so each trace entry reads as a millisecond timestamp, a tab, this method's
            // signature, a tab, then the message.
            var st = new StackTrace(true);

            try
            {
                // Creating the controller does not query the service manager; the first property
                // read does, and it throws when no service named soapserver is installed, which
                // sends control to the catch below.
                using (System.ServiceProcess.ServiceController svcSoapServer = new System.ServiceProcess.ServiceController("soapserver"))
                {
                    GlobalServicesClass.g_SSsvcDisplayName = svcSoapServer.DisplayName.ToString();
                    GlobalServicesClass.g_SSsvcName = svcSoapServer.ServiceName.ToString();
                    // Status is a ServiceControllerStatus enum, so ToString stores its name, for
                    // example "Running" or "Stopped".
                    GlobalServicesClass.g_SSsvcStatus = svcSoapServer.Status.ToString();
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_SSsvcDisplayName.ToString());
                }
            }
            catch
            {
                // This bare catch handles any failure of the block above and always reports
                // "Service Does Not Exist" with fixed texts. Labels are set through Invoke because
                // DoWork runs on a worker thread and WinForms controls may only be touched from
                // the UI thread; Invoke also blocks this worker until the labels are written.
                MethodInvoker showServiceMissing = delegate()
                {
                    lblSSDisplayName.Text = "Obrotro PVS SOAP Server";
                    lblSSsvcName.Text = "soapserver";
                    lblStartType.Text = "N/A";
                    lblSSstatus.Text = "Service Does Not Exist";
                    lblSSDelayedAutoStart.Text = "N/A";
                    lblSSlogonAs.Text = "N/A";
                };
                this.Invoke(showServiceMissing);
            }

            // Kept in its own try so a missing service above does not skip the registry reads; any
            // exception is only logged, leaving g_SSDelayedAutoStart unchanged.
            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\soapserver"))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");
                
                    // GetValue is called once to test and once to read. When the value is absent,
                    // "0" is stored so readers of the field get a number string rather than null.
                    if (pvsServerKey.GetValue("DelayedAutoStart") != null)
                    {
                        // The DWORD comes back boxed as an int, so ToString yields for example
                        // "1".
                        GlobalServicesClass.g_SSDelayedAutoStart = pvsServerKey.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_SSDelayedAutoStart = "0";
                    }
                
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                // Reopened rather than reusing the key above, so this step runs even if the
                // previous block threw; the null check skips it when the key does not exist.
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\soapserver"))
                {
                    if (pvsServerKey != null)
                    {
                        // ObjectName is the account the service runs under, for example
                        // "LocalSystem". Start is the Windows start-type DWORD stored as text: "2"
                        // is automatic, "3" manual and "4" disabled. With Start "2" and
                        // DelayedAutoStart "1" the service starts automatically but delayed.
                        GlobalServicesClass.g_SSLogonAs = pvsServerKey.GetValue("ObjectName").ToString();
                        GlobalServicesClass.g_SSstartType = pvsServerKey.GetValue("Start").ToString();
                        // The display name logged here is the one captured by the
                        // ServiceController step.
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_SSsvcDisplayName.ToString());
                        pvsServerKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same three steps as the SOAP server handler, applied to the StreamService service.
        /// Results go to the g_StS* fields, and the failure labels are the lblStS* set.
        /// </summary>
        private void bgwGetPVSStreamServiceDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            var st = new StackTrace(true);

            try
            {
                // Reading DisplayName throws when StreamService is not installed, which moves
                // control to the catch and its fixed label texts.
                using (System.ServiceProcess.ServiceController svcStreamService = new System.ServiceProcess.ServiceController("StreamService"))
                {
                    GlobalServicesClass.g_StSsvcDisplayName = svcStreamService.DisplayName.ToString();
                    GlobalServicesClass.g_StSsvcName = svcStreamService.ServiceName.ToString();
                    GlobalServicesClass.g_StSsvcStatus = svcStreamService.Status.ToString();
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_StSsvcDisplayName.ToString());

                }
            }
            catch
            {
                // Marshalled to the UI thread with Invoke, which also holds this worker until the
                // labels have been updated.
                MethodInvoker showServiceMissing = delegate()
                {
                    lblStSDisplayName.Text = "Obrotro PVS Stream Service";
                    lblStSsvcName.Text = "StreamService";
                    lblStSstartType.Text = "N/A";
                    lblStSstatus.Text = "Service Does Not Exist";
                    lblStSDelayedAutoStart.Text = "N/A";
                    lblStSlogonAs.Text = "N/A";
                };
                this.Invoke(showServiceMissing);
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\StreamService"))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // An absent DelayedAutoStart value is normalised to "0"; any exception in this
                    // block is logged and leaves g_StSDelayedAutoStart as it was.
                    if (pvsServerKey.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_StSDelayedAutoStart = pvsServerKey.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_StSDelayedAutoStart = "0";
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\StreamService"))
                {
                    // Skipped when the StreamService key is missing, so g_StSLogonAs and
                    // g_StSstartType keep their earlier values.
                    if (pvsServerKey != null)
                    {
                        GlobalServicesClass.g_StSLogonAs = pvsServerKey.GetValue("ObjectName").ToString();
                        // Start holds the numeric start type as text, for example "3" for manual.
                        GlobalServicesClass.g_StSstartType = pvsServerKey.GetValue("Start").ToString();
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_StSsvcDisplayName.ToString());
                        pvsServerKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same three steps for the BNTFTP service. Results go to the g_BNTFTP* fields, and the
        /// lblTFTP* labels are filled when the service cannot be read.
        /// </summary>
        private void bgwGetPVSTFTPServiceDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            var st = new StackTrace(true);

            try
            {
                // The first property read fails if BNTFTP is not registered with the service
                // manager, and the catch then shows the fixed texts.
                using (System.ServiceProcess.ServiceController svcBNTFTP = new System.ServiceProcess.ServiceController("BNTFTP"))
                {
                    GlobalServicesClass.g_BNTFTPsvcDisplayName = svcBNTFTP.DisplayName.ToString();
                    GlobalServicesClass.g_BNTFTPsvcName = svcBNTFTP.ServiceName.ToString();
                    GlobalServicesClass.g_BNTFTPsvcStatus = svcBNTFTP.Status.ToString();
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_BNTFTPsvcDisplayName.ToString());

                }
            }
            catch
            {
                MethodInvoker showServiceMissing = delegate()
                {
                    lblTFTPDisplayName.Text = "Obrotro TFTP Service";
                    lblTFTPsvcName.Text = "BNTFTP";
                    lblTFTPstartType.Text = "N/A";
                    lblTFTPstatus.Text = "Service Does Not Exist";
                    lblTFTPDelayedAutoStart.Text = "N/A";
                    lblTFTPlogonAs.Text = "N/A";
                };
                this.Invoke(showServiceMissing);
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\BNTFTP"))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // Missing DelayedAutoStart becomes "0"; an exception here is logged only.
                    if (pvsServerKey.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_BNTFTPDelayedAutoStart = pvsServerKey.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_BNTFTPDelayedAutoStart = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\BNTFTP"))
                {
                    // The null check covers a missing BNTFTP key; values read inside are stored as
                    // their string forms.
                    if (pvsServerKey != null)
                    {
                        GlobalServicesClass.g_BNTFTPLogonAs = pvsServerKey.GetValue("ObjectName").ToString();
                        GlobalServicesClass.g_BNTFTPstartType = pvsServerKey.GetValue("Start").ToString();
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_BNTFTPsvcDisplayName.ToString());
                        pvsServerKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same three steps for the PVSTSB service. Results go to the g_PVSTSB* fields, and the
        /// lblPVSTSB* labels are used when the service is absent.
        /// </summary>
        private void bgwGetPVSTSBServiceDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            var st = new StackTrace(true);

            try
            {
                // Any exception while reading these three properties, including a missing PVSTSB
                // service, leads to the catch and its fixed label texts.
                using (System.ServiceProcess.ServiceController svcTargetService = new System.ServiceProcess.ServiceController("PVSTSB"))
                {
                    GlobalServicesClass.g_PVSTSBsvcDisplayName = svcTargetService.DisplayName.ToString();
                    GlobalServicesClass.g_PVSTSBsvcName = svcTargetService.ServiceName.ToString();
                    GlobalServicesClass.g_PVSTSBsvcStatus = svcTargetService.Status.ToString();
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Windows Service Information: " + GlobalServicesClass.g_PVSTSBsvcDisplayName.ToString());

                }
            }
            catch
            {
                MethodInvoker showServiceMissing = delegate()
                {
                    lblPVSTSBDisplayName.Text = "Obrotro PVS Two Stage Boot Server";
                    lblPVSTSBsvcName.Text = "PVSTSB";
                    lblPVSTSBstartType.Text = "N/A";
                    lblPVSTSBstatus.Text = "Service Does Not Exist";
                    lblPVSTSBDelayedAutoStart.Text = "N/A";
                    lblPVSTSBlogonAs.Text = "N/A";
                };
                this.Invoke(showServiceMissing);
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\PVSTSB"))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tChecking Existence of DelayedAutoStart Registry Value.");

                    // A value that is not present is stored as "0"; failures here are logged and
                    // leave the previous field value.
                    if (pvsServerKey.GetValue("DelayedAutoStart") != null)
                    {
                        GlobalServicesClass.g_PVSTSBDelayedAutoStart = pvsServerKey.GetValue("DelayedAutoStart").ToString();
                    }
                    else
                    {
                        GlobalServicesClass.g_PVSTSBDelayedAutoStart = "0";
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }

            try
            {
                using (Microsoft.Win32.RegistryKey pvsServerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\PVSTSB"))
                {
                    // Only runs when the PVSTSB key exists; ObjectName and Start are read and
                    // stored as text.
                    if (pvsServerKey != null)
                    {
                        GlobalServicesClass.g_PVSTSBLogonAs = pvsServerKey.GetValue("ObjectName").ToString();
                        GlobalServicesClass.g_PVSTSBstartType = pvsServerKey.GetValue("Start").ToString();
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Additional Windows Service Information: " + GlobalServicesClass.g_PVSTSBsvcDisplayName.ToString());
                        pvsServerKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tException received while collecting Windows Service information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes a netstat-style CSV of TCP listeners, TCP connections and UDP listeners. No
        /// exception is caught here, so a failure such as a missing output folder ends the handler
        /// and reaches the BackgroundWorker's completion event as its error.
        /// </summary>
        private void bgwGetNetstat_DoWork(object sender, DoWorkEventArgs e)
        {
            var st = new StackTrace(true);

            // IsExist only chooses the output folder; both branches write identical content.
            if (IsExist == true)
            {
                // Built by plain concatenation, so with g_systemDrive "C:" and host "HOST1" the
                // path is C:\ObrotroDiagnostics\data\PVS-HOST1\Ports.csv.
                GlobalSystemInfoClass.g_netstatRptName = GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName + "\\Ports.csv";
                // The TCP listener and connection snapshots are taken before the file is opened;
                // the UDP snapshot is taken later, after the TCP rows are written.
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpEndPointList = properties.GetActiveTcpListeners();
                TcpConnectionInformation[] connectionInformationList = properties.GetActiveTcpConnections();

                // StreamWriter creates the file or overwrites an existing one, but the containing
                // folder must already exist.
                using (StreamWriter netstatOutput = new StreamWriter(GlobalSystemInfoClass.g_netstatRptName))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Port Information.");
                    // TCP connection rows fill all four columns. TCP listener rows leave the foreign
                    // address empty, and UDP rows fill only the first two, because a listener has
                    // no foreign address or state.
                    netstatOutput.WriteLine("Proto,Local Address,Foreign Address,State");
                    foreach (IPEndPoint ActiveL in tcpEndPointList)
                    {
                        netstatOutput.WriteLine("TCP," + ActiveL.Address.ToString() + ":" + ActiveL.Port.ToString() + ",," + TcpState.Listen.ToString());
                    }
                    foreach (TcpConnectionInformation ActiveA in connectionInformationList)
                    {
                        netstatOutput.WriteLine("TCP," + ActiveA.LocalEndPoint.Address.ToString() + ":" + ActiveA.LocalEndPoint.Port.ToString() + "," + ActiveA.RemoteEndPoint.Address.ToString() + ":" + ActiveA.RemoteEndPoint.Port.ToString() + "," + ActiveA.State.ToString());
                    }
                    IPEndPoint[] udpEndPointList = properties.GetActiveUdpListeners();
                    foreach (IPEndPoint ActiveU in udpEndPointList)
                    {
                        netstatOutput.WriteLine("UDP," + ActiveU.ToString());
                    }
                }
            }
            else
            {
                // Used when IsExist is false: the report goes beside the executable in a folder
                // named after the host, for example <exe folder>\HOST1\Ports.csv.
                GlobalSystemInfoClass.g_netstatRptName = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName + "\\Ports.csv";
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpEndPointList = properties.GetActiveTcpListeners();
                TcpConnectionInformation[] connectionInformationList = properties.GetActiveTcpConnections();

                // Same overwrite and folder rules as the other branch; rows follow the same
                // four-column layout.
                using (StreamWriter netstatOutput = new StreamWriter(GlobalSystemInfoClass.g_netstatRptName))
                {
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting Port Information.");
                    netstatOutput.WriteLine("Proto,Local Address,Foreign Address,State");
                    foreach (IPEndPoint ActiveL in tcpEndPointList)
                    {
                        netstatOutput.WriteLine("TCP," + ActiveL.Address.ToString() + ":" + ActiveL.Port.ToString() + ",," + TcpState.Listen.ToString());
                    }
                    foreach (TcpConnectionInformation ActiveA in connectionInformationList)
                    {
                        netstatOutput.WriteLine("TCP," + ActiveA.LocalEndPoint.Address.ToString() + ":" + ActiveA.LocalEndPoint.Port.ToString() + "," + ActiveA.RemoteEndPoint.Address.ToString() + ":" + ActiveA.RemoteEndPoint.Port.ToString() + "," + ActiveA.State.ToString());
                    }
                    // As in the other branch, UDP listeners are read only after the TCP rows have
                    // been written.
                    IPEndPoint[] udpEndPointList = properties.GetActiveUdpListeners();
                    foreach (IPEndPoint ActiveU in udpEndPointList)
                    {
                        netstatOutput.WriteLine("UDP," + ActiveU.ToString());
                    }
                }
            }

        }
    }
}
