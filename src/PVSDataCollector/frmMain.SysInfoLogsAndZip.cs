/*
 * Gathers machine facts into a comma-separated report, copies the provisioning service's log and
 * config files, zips the collected host folder, and deletes that folder. Work is split across
 * BackgroundWorker DoWork handlers. These handlers share the IsExist flag, which picks one of two
 * folder layouts, and the static fields of GlobalSystemInfoClass and GlobalServicesClass, which
 * carry paths and collected values between them. Status text, trace lines and most report writes
 * go through Invoke, which runs them on the UI thread and blocks the worker until each finishes,
 * so rows keep their order. The compress step reads what the collectors wrote, and the cleanup
 * step deletes it, so they must run in that order.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Management;
using ICSharpCode.SharpZipLib.Zip;
using System.Net;

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Writes one "label,value" row per fact to SysInfo.csv and stores each value in
        /// GlobalSystemInfoClass for later use. WMI queries run one after another, and every query
        /// except the first is wrapped so that a ManagementException only adds a trace line. The
        /// network section then appends adapter, address, mask, gateway, DNS and DHCP rows.
        /// </summary>
        private void bgwGetSysInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            // Captured once here so that frame 0 is this DoWork method. Trace lines written later
            // from inside the anonymous delegates still name DoWork, not the delegate.
            StackTrace st = new StackTrace(true);

            // Invoke is required because rtbStatus belongs to the UI thread and this handler runs
            // on a worker thread.
            Invoke(new MethodInvoker(delegate
            {
                // notify the status window
                rtbStatus.Clear();
                rtbStatus.AppendText("Collecting System Information." + Environment.NewLine);

                //write a message to debugView log
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCollecting System Information.");
                
            }));
            
            // IsExist picks the output layout: under the system drive's
            // ObrotroDiagnostics\data\PVS-<host> folder, or a <host> folder next to the
            // executable. The copy, compress and cleanup steps build the same paths, so all of
            // them must change together.
            if (IsExist == true)
            {
                // Report path for the IsExist layout. g_systemDrive and g_hostName must already be
                // set before this worker starts.
                GlobalSystemInfoClass.g_SysInfoRptName = GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName + "\\SysInfo.csv";
                Invoke(new MethodInvoker(delegate
                {
                        // notify the status text box;
                        rtbStatus.AppendText("1X-HF detected" + Environment.NewLine); 
                    
                    // write debug view message
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t1X-HF detected"); 
                }));
                
            }
            else
            {
                // Report path for the other layout, a host-named folder beside the executable.
                GlobalSystemInfoClass.g_SysInfoRptName = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName + "\\SysInfo.csv";
                Invoke(new MethodInvoker(delegate
                {
                        // notify the status text box
                    rtbStatus.AppendText("Provisioning server 5.x detected" + Environment.NewLine); 

                    // write debug view message
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tProvisioning server 5.x detected"); 
                }));

            }
            
            // StreamWriter creates or overwrites the file but does not create folders, so the host
            // folder must already exist or this throws. The writer is used from inside Invoke
            // delegates on the UI thread, while the worker waits on each call.
            using (System.IO.StreamWriter swSysInfo = new System.IO.StreamWriter(GlobalSystemInfoClass.g_SysInfoRptName))
            {
                // collect relevant data

                // collect computer system
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                // This first query is outside any try, so a WMI failure here is not caught in this
                // method. It ends DoWork, and the BackgroundWorker reports the error through its
                // completed event.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // notify the text box
                        rtbStatus.AppendText("Getting Computer System Info." + Environment.NewLine); 

                        //write an event to the debugView
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting Computer System Info."); 
                    
                        // Each property falls back to "<property>-NOT ON SYSTEM" when WMI returns
                        // null, so every fact always produces a row and the later ToString calls
                        // never see null.
                        GlobalSystemInfoClass.g_computerSystemId = (queryObj["SystemSKUNumber"] == null ? "SystemSKUNumber-NOT ON SYSTEM" : queryObj["SystemSKUNumber"].ToString());
                        swSysInfo.WriteLine("SystemSKUNumber," + GlobalSystemInfoClass.g_computerSystemId.ToString()); //write system info to log

                        GlobalSystemInfoClass.g_manufacturer = (queryObj["Manufacturer"] == null ? "Manufacturer-NOT ON SYSTEM" : queryObj["Manufacturer"].ToString());
                        swSysInfo.WriteLine("Manufacturer," + GlobalSystemInfoClass.g_manufacturer.ToString()); //write system info to log

                        GlobalSystemInfoClass.g_model = (queryObj["Model"] == null ? "Model-NOT ON SYSTEM" : queryObj["Model"].ToString());
                        swSysInfo.WriteLine("Model," + GlobalSystemInfoClass.g_model.ToString()); //write system info to log
                    }));
                }

                try
                {
                    // collect operating system
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                    // Each instance of the class adds its own set of rows. Win32_OperatingSystem
                    // normally returns one instance.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // notify the text box
                            rtbStatus.AppendText("Getting Operating System Info." + Environment.NewLine); 

                            // write an event to the debugview
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting Operating System Info."); 
                    
                            GlobalSystemInfoClass.g_operatingSystem = (queryObj["Caption"] == null ? "Caption-NOT ON SYSTEM" : queryObj["Caption"].ToString());
                            // TrimEnd(' ') removes trailing spaces from the caption before it is
                            // written. The stored global keeps them.
                            swSysInfo.WriteLine("Caption," + GlobalSystemInfoClass.g_operatingSystem.TrimEnd(' ')); //write system info to log

                            GlobalSystemInfoClass.g_OSBuildNumber = (queryObj["BuildNumber"] == null ? "BuildNumber-NOT ON SYSTEM" : queryObj["BuildNumber"].ToString());
                            swSysInfo.WriteLine("BuildNumber," + GlobalSystemInfoClass.g_OSBuildNumber.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_OSArchitecture = (queryObj["OSArchitecture"] == null ? "OSArchitecture-NOT ON SYSTEM" : queryObj["OSArchitecture"].ToString());
                            swSysInfo.WriteLine("OSArchitecture," + GlobalSystemInfoClass.g_OSArchitecture.ToString()); //write system info to log
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            //write an event viewer message
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message); 
                    }));
                
                }

                // get the timezone
                TimeZone localZone = TimeZone.CurrentTimeZone;
                // The daylight-saving check only changes the status text. It writes no row to the
                // report.
                DateTime dt1 = DateTime.Now;
                // bool.ToString gives "True" or "False", so this string comparison matches only
                // when DST is in effect at the current local time.
                String timeSave = localZone.IsDaylightSavingTime(dt1).ToString();
                if (timeSave == "True")
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            //notify the rtb
                        rtbStatus.AppendText("Daylight saving time detected" + Environment.NewLine); 

                        // notify the trace log
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tDaylight saving time detected."); 
                    }));
                
                }
                else
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // notify the notify box
                        rtbStatus.AppendText("Daylight saving time not detected" + Environment.NewLine); 

                        // notify the trace log
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tDaylight saving time not detected."); 
                    }));
                
                }

                //get domain in which the machine is registered
                try
                {
                    // collect computer system and report domain to the sys info log
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                    // This query adds a Domain row. The name-and-owner query below also writes
                    // Domain, so the report carries a Domain row from each pass.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // notify the notification box
                            rtbStatus.AppendText("Getting domain." + Environment.NewLine); 

                            // notify the sys info log
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting domain."); 

                            GlobalSystemInfoClass.g_domain = (queryObj["Domain"] == null ? "Domain-NOT ON SYSTEM" : queryObj["Domain"].ToString());
                            swSysInfo.WriteLine("Domain," + GlobalSystemInfoClass.g_domain.ToString()); //write system info to log
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // notify the status event viewer
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message); 
                    }));
                
                }

                // get computer name and owner
                try
                {
                    // Writes computer rows labelled "Name". The processor section also uses the
                    // "Name" label, so a reader must tell the two apart by where the row falls in
                    // the file.
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            GlobalSystemInfoClass.g_computerName = (queryObj["Name"] == null ? "Name-NOT ON SYSTEM" : queryObj["Name"].ToString());
                            swSysInfo.WriteLine("Name," + GlobalSystemInfoClass.g_computerName.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_primaryOwnerName = (queryObj["PrimaryOwnerName"] == null ? "PrimaryOwnerName-NOT ON SYSTEM" : queryObj["PrimaryOwnerName"].ToString());
                            swSysInfo.WriteLine("PrimaryOwnerName," + GlobalSystemInfoClass.g_primaryOwnerName.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_domain = (queryObj["Domain"] == null ? "Domain-NOT ON SYSTEM" : queryObj["Domain"].ToString());
                            swSysInfo.WriteLine("Domain," + GlobalSystemInfoClass.g_domain.ToString()); //write system info to log
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // write an event viewer message
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message); 
                    }));
                
                }

                // get operating system language and service pack
                try
                {
                    // OSLanguage is written as the raw number WMI reports. It is not converted to
                    // a language name.
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            GlobalSystemInfoClass.g_OSLanguage = (queryObj["OSLanguage"] == null ? "OSLanguage-NOT ON SYSTEM" : queryObj["OSLanguage"].ToString());
                            swSysInfo.WriteLine("OSLanguage," + GlobalSystemInfoClass.g_OSLanguage.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_OSServicePackMajorVersion = (queryObj["ServicePackMajorVersion"] == null ? "ServicePackMajorVersion-NOT ON SYSTEM" : queryObj["ServicePackMajorVersion"].ToString());
                            swSysInfo.WriteLine("ServicePackMajorVersion," + GlobalSystemInfoClass.g_OSServicePackMajorVersion.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_OSServicePackMinorVersion = (queryObj["ServicePackMinorVersion"] == null ? "ServicePackMinorVersion-NOT ON SYSTEM" : queryObj["ServicePackMinorVersion"].ToString());
                            swSysInfo.WriteLine("ServicePackMinorVersion," + GlobalSystemInfoClass.g_OSServicePackMinorVersion.ToString()); //write system info to log
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // write an event viewer message
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message); 
                    }));
                
                }

                // get processor information
                try
                {
                    // collect processor
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                    // One set of CPU rows is written for each processor instance, so a machine
                    // with two sockets produces two sets in a row.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // notify the tbr
                            rtbStatus.AppendText("Getting processor information." + Environment.NewLine); 

                            // notify the event viewer
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting processor information."); 

                            // Architecture is written as the raw WMI code, not as a name.
                            GlobalSystemInfoClass.g_CPUArchitecture = (queryObj["Architecture"] == null ? "Architecture-NOT ON SYSTEM" : queryObj["Architecture"].ToString());
                            swSysInfo.WriteLine("CPU Architecture," + GlobalSystemInfoClass.g_CPUArchitecture.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_CPUClockSpeed = (queryObj["MaxClockSpeed"] == null ? "MaxClockSpeed-NOT ON SYSTEM" : queryObj["MaxClockSpeed"].ToString());
                            swSysInfo.WriteLine("Clock Speed," + GlobalSystemInfoClass.g_CPUClockSpeed.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_CPUDeviceID = (queryObj["DeviceID"] == null ? "DeviceID-NOT ON SYSTEM" : queryObj["DeviceID"].ToString());
                            swSysInfo.WriteLine("DeviceID," + GlobalSystemInfoClass.g_CPUDeviceID.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_CPUName = (queryObj["Name"] == null ? "Name-NOT ON SYSTEM" : queryObj["Name"].ToString());
                            swSysInfo.WriteLine("Name," + GlobalSystemInfoClass.g_CPUName.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_CPUNumberOfCores = (queryObj["NumberOfCores"] == null ? "NumberOfCores-NOT ON SYSTEM" : queryObj["NumberOfCores"].ToString());
                            swSysInfo.WriteLine("NumberOfCores," + GlobalSystemInfoClass.g_CPUNumberOfCores.ToString()); //write system info to log

                            GlobalSystemInfoClass.g_CPUNumberOfLogicalProcessors = (queryObj["NumberOfLogicalProcessors"] == null ? "NumberOfLogicalProcessors-NOT ON SYSTEM" : queryObj["NumberOfLogicalProcessors"].ToString());
                            swSysInfo.WriteLine("NumberOfLogicalProcessors," + GlobalSystemInfoClass.g_CPUNumberOfLogicalProcessors.ToString()); //write system info to log
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            // write an event viewer message
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message); 
                    }));
                
                }
            
                // get BIOS version
                try
                {
                    // The "Finished collecting" trace is written inside the BIOS loop, once per
                    // BIOS instance, before the network rows are written.
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // notify the text box
                            rtbStatus.AppendText("Getting BIOS information." + Environment.NewLine); 
                            // notify the event viewer
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting BIOS information."); 

                            // Version falls back to "Version-NOT ON SYSTEM" the same way as the
                            // other properties.
                            GlobalSystemInfoClass.g_BIOSVersion = (queryObj["Version"] == null ? "Version-NOT ON SYSTEM" : queryObj["Version"].ToString());
                            swSysInfo.WriteLine("BIOS Version" + "," + GlobalSystemInfoClass.g_BIOSVersion.ToString()); //write system info to log

                            //write a debugview message
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tFinished collecting System Information."); 
                        }));
                    }
                }
                catch (ManagementException err)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                            //write an error to eventviewer
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tAn error occurred while querying for WMI data: " + err.Message)
                            ; 
                    }));
                
                }
            
                // Get Network information
                // GetAllNetworkInterfaces returns every adapter, including loopback and
                // disconnected ones. Filtering happens inside the loop.
                NetworkInterface[] nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                // close the sys info log if we can't find any network adapters
                if (nic == null || nic.Length < 1)
                {
                    // With an empty array the adapter loop below runs zero times. The using block
                    // then disposes a writer that is already closed, which StreamWriter accepts.
                    Invoke(new MethodInvoker(delegate
                    {
                        // Close is called on the UI thread through Invoke, the same thread that
                        // makes all the other writes to this writer.
                        swSysInfo.Close();
                        swSysInfo.Dispose();
                    }));

                } // if (nic == null || nic.Length < 1)

                // iterate through network cards
                foreach (NetworkInterface adapter in nic)
                {
                    // This status line is shown for every adapter, including loopback, because it
                    // comes before the loopback check.
                    Invoke(new MethodInvoker(delegate
                    {
                            // notify the status rtb
                        rtbStatus.AppendText("Getting adapter info." + Environment.NewLine); 
                        // notify verbose event log
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting adapter info."); 
                    }));

                    // get properties of the adapter
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                
                    //exclude loopback
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    { 
                        // Loopback adapters produce no rows at all, because this check comes
                        // before any write for the adapter.
                        continue;
                    }

                    // Adapter rows are written as a group: name, type and speed, followed by its
                    // addresses, masks, gateways, DNS and DHCP servers.
                    Invoke(new MethodInvoker(delegate
                    {
                            // notify the status rtb
                        rtbStatus.AppendText("Getting interface information for " + adapter.Description + Environment.NewLine); 
                    
                        // notify the eventlog
                        Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tGetting interface information for " + adapter.Description); 

                        // write information about the adapter to the connection info log
                        swSysInfo.WriteLine("Network Card Name," + adapter.Description.ToString()); 
                        // NetworkInterfaceType is written as its enum name, for example Ethernet
                        // or Wireless80211.
                        swSysInfo.WriteLine("Network Card Type," + adapter.NetworkInterfaceType.ToString()); 
                        // Speed is the value NetworkInterface reports in bits per second. For
                        // example, a 1 Gb link writes 1000000000.
                        swSysInfo.WriteLine("Network Card Speed," + adapter.Speed.ToString()); 
                    }));

                    // get info for ip address
                    foreach (UnicastIPAddressInformation ipAddr in adapter.GetIPProperties().UnicastAddresses)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            // check if an IPv6 address is associated with the NIC
                            if (ipAddr.Address.ToString().Contains(":"))
                            {
                                // handle environments that have adapters with IPv6 address configured
                                swSysInfo.WriteLine("IPV6 Address," + ipAddr.Address.ToString());
                            } // if (ipAddr.Address.ToString().Contains(":"))
                            else
                            {
                                // handle IPv4 address
                                swSysInfo.WriteLine("IPV4 Address," + ipAddr.Address.ToString());
                            } // else
                        }));

                    } // foreach (UnicastIPAddressInformation ipAddr in adapter.GetIPProperties().UnicastAddresses)

                    // collect subnet info from unicastaddressinformation and write it to the sysinfo file.
                    foreach (UnicastIPAddressInformation uni in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // This second pass walks the same UnicastAddresses in the same order, so
                        // the mask rows line up one-to-one with the address rows above. A reader
                        // pairs them by position.
                        Invoke(new MethodInvoker(delegate
                        {
                            // For IPv6 the row holds the prefix length, such as 64. For IPv4 it
                            // holds the dotted mask.
                            if (uni.Address.ToString().Contains(":"))
                            {
                                // write IPv6subnet info to sys info file
                                swSysInfo.WriteLine("IPV6 Subnet Mask," + uni.PrefixLength);
                            }
                            else
                            {
                                // write the IPv4 subnet info to the sys info file
                                swSysInfo.WriteLine("IPV4 Subnet Mask," + IPAddress.Parse(uni.IPv4Mask.ToString()).ToString()
                                     );
                            } // else
                        }));

                    } // foreach (UnicastIPAddressInformation uni in adapter.GetIPProperties().UnicastAddresses)

                    // collect default gateway IP
                    foreach (GatewayIPAddressInformation gatewayAddr in adapter.GetIPProperties().GatewayAddresses)
                    {
                        // Write the gateway address to the sysinfo file.
                        Invoke(new MethodInvoker(delegate
                        {
                            // An adapter with no gateway writes no Gateway row. The same holds for
                            // the DNS and DHCP loops below.
                            swSysInfo.WriteLine("Gateway Address," + gatewayAddr.Address.ToString());
                        }));

                    } // foreach (GatewayIPAddressInformation gatewayAddr in adapter.GetIPProperties().GatewayAddresses)

                    //skip loopback cards
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    { 
                        // The loopback case has already been skipped above, so no loopback adapter
                        // reaches this point.
                        continue;
                    }

                    // collect DNS IP addressess
                    IPAddressCollection dnsAddresses = properties.DnsAddresses;
                    // properties was read from this adapter before the loopback check, so DNS and
                    // DHCP rows belong to the same adapter as the rows above.
                    foreach (IPAddress dns in dnsAddresses)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // write the DNS address to the sys info file
                            swSysInfo.WriteLine("DNS Server Address," + dns.ToString());
                        }));
                    
                    } // foreach (IPAddress dns in dnsAddresses)

                    // collect DHCP IP address
                    IPAddressCollection dhcpServers = properties.DhcpServerAddresses;
                    // DHCP server addresses are listed only for adapters that obtained their
                    // address by DHCP. Adapters with static addresses write no DHCP row.
                    foreach (IPAddress dhcp in dhcpServers)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                                // write the DHCP address to the sys info file
                            swSysInfo.WriteLine("DHCP Server Address," + dhcp.ToString());
                        }));
                    
                    } // foreach (IPAddress dhcp in dhcpServers)
                } // foreach (NetworkInterface adapter in nic)
            } // using (swSysInfo)
        }

        /// <summary>
        /// Event logs are collected only in the layout beside the executable. In the IsExist layout
        /// this worker does nothing.
        /// </summary>
        private void bgwGetEventLogs_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!IsExist)
            {
                GetEventLogs();
            }
        }

        /// <summary>
        /// Creates the PVSLogs folder for the current layout and copies every file from the
        /// service's Log folder into it. It also sets the GlobalServicesClass path fields that the
        /// cleanup worker reads.
        /// </summary>
        private void bgwCopyPVSLogs_DoWork(object sender, DoWorkEventArgs e)
        {
            StackTrace st = new StackTrace(true);

            if (IsExist)
            {
                //notify verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCreating Logs Directory."); 
                
                // Directory.CreateDirectory also creates any missing parent folders, and does
                // nothing if the folder already exists, so repeated runs do not fail.
                Directory.CreateDirectory(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSLogs");
                
                // write an event to the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t" + GlobalSystemInfoClass.g_systemDrive +"\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSLogs created."); 

                // The source is the same in both layouts. Only the destination differs.
                GlobalServicesClass.g_PVSLogPath = (GlobalSystemInfoClass.g_systemDrive + "\\ProgramData\\Obrotro\\Provisioning Services\\Log\\");
                GlobalServicesClass.g_fileName = "";
                GlobalServicesClass.g_destPath = (GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString()) + "\\PVSLogs\\";
                // Path.Combine with an empty file name returns g_destPath unchanged, so g_destFile
                // starts as the folder path until the loop sets a real file name.
                GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);

            }
            else
            {
                //notify the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCreating Logs Directory."); 

                // Used both to build the folder and to set g_destPath, so both refer to the same
                // location.
                string executablePath = Path.GetDirectoryName(Application.ExecutablePath);

                Directory.CreateDirectory(executablePath + "\\" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSLogs");

                //write and event to the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t" + executablePath + "\\" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSLogs created."); 

                GlobalServicesClass.g_PVSLogPath = (GlobalSystemInfoClass.g_systemDrive + "\\ProgramData\\Obrotro\\Provisioning Services\\Log\\");
                GlobalServicesClass.g_fileName = "";
                // g_destPath holds this PVSLogs folder until the config worker overwrites it.
                GlobalServicesClass.g_destPath = (executablePath  + "\\" + GlobalSystemInfoClass.g_hostName.ToString()) + "\\PVSLogs\\";
                GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);

            }
            
            // If the Log folder is missing, nothing is copied and only a trace line is written.
            // The empty PVSLogs folder still exists.
            if (Directory.Exists(GlobalServicesClass.g_PVSLogPath))
            {
                // Only files directly in the Log folder are copied. Subfolders are ignored.
                string[] pvsLogFiles = Directory.GetFiles(GlobalServicesClass.g_PVSLogPath);

                //notify verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCopying PVS Logs."); 

                foreach (string s in pvsLogFiles)
                {
                    // g_fileName and g_destFile are static fields rewritten for each file. They
                    // hold the last file's values after the loop.
                    GlobalServicesClass.g_fileName = Path.GetFileName(s);
                    GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);
                    
                        // Copy each file to the destination directory, also one the service holds open
                    CopySharedFile(s, GlobalServicesClass.g_destFile);
                }
            }
            else // (!Directory.Exists(GlobalServicesClass.g_PVSLogPath))
            {
                Invoke(new MethodInvoker(delegate
                {
                    //notify the verbose eventlog
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t\t" + "PVS Logs not found."); 
                }));
            } // else
        } // private void bgwCopyPVSLogs_DoWork(object sender, DoWorkEventArgs e)

        /// <summary>
        /// Same shape as the log copy, but it copies only the *.config files from the service's
        /// ProgramData folder into a PVSConfigs folder. It leaves g_destPath pointing at
        /// PVSConfigs.
        /// </summary>
        private void bgwCopyPVSLogConfigs_DoWork(object sender, DoWorkEventArgs e)
        {
            // get the current method for logging
            StackTrace st = new StackTrace(true);

            if (IsExist)
            {
                // notify verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCreating PVS Configs Directory."); 

                Directory.CreateDirectory(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() +
                       "\\PVSConfigs");
                // notify the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t" + GlobalSystemInfoClass.g_systemDrive +
                    "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSConfigs created."); 

                // Configs are read from the parent of the Log folder used by the log copy.
                GlobalServicesClass.g_PVSLogConfigPath = (GlobalSystemInfoClass.g_systemDrive + "\\ProgramData\\Obrotro\\Provisioning Services\\");
                GlobalServicesClass.g_fileName = "";
                GlobalServicesClass.g_destPath = (GlobalSystemInfoClass.g_systemDrive +"\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString()) + "\\PVSConfigs\\";
                GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);
            }
            else // (!IsExist)
            {
                // notify the verbose eventlogs
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCreating PVS Configs Directory."); 

                string executablePath = Path.GetDirectoryName(Application.ExecutablePath);

                Directory.CreateDirectory(executablePath + "\\" + GlobalSystemInfoClass.g_hostName.ToString() + "\\PVSConfigs");

                // notify the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\t" + executablePath + "\\" + GlobalSystemInfoClass.g_hostName.ToString() +
                    "\\PVSConfigs created."); 

                GlobalServicesClass.g_PVSLogConfigPath = (GlobalSystemInfoClass.g_systemDrive + "\\ProgramData\\Obrotro\\Provisioning Services\\");
                GlobalServicesClass.g_fileName = "";
                // After this line, g_destPath names the PVSConfigs folder. In the
                // executable-folder layout, cleanup deletes whichever of PVSLogs or PVSConfigs set
                // g_destPath last.
                GlobalServicesClass.g_destPath = (executablePath + "\\" + GlobalSystemInfoClass.g_hostName.ToString()) + "\\PVSConfigs\\";
                GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);

            } // else

            if (Directory.Exists(GlobalServicesClass.g_PVSLogConfigPath))
            {
                // Only top-level files whose names end in .config are picked up.
                string[] pvsConfigFiles = Directory.GetFiles(GlobalServicesClass.g_PVSLogConfigPath, "*.config");
                
                // notify the verbose eventlog
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tCopying PVS Config Files."); 

                foreach (string s in pvsConfigFiles)
                {
                    GlobalServicesClass.g_fileName = Path.GetFileName(s);
                    GlobalServicesClass.g_destFile = Path.Combine(GlobalServicesClass.g_destPath, GlobalServicesClass.g_fileName);
                    // A failed copy is traced, and the loop continues with the next config file,
                    // so one locked or missing file does not stop the rest.
                    try
                    {
                        // The overwrite flag lets a rerun replace configs copied earlier.
                        // File.Copy fails on a file another process holds open for writing, which
                        // the catch handles.
                        File.Copy(s, GlobalServicesClass.g_destFile, true);
                    }
                    catch(Exception)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            // notify the eventlog
                            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tError copying config files, files are missing."); 
                        }));
                    }
                }
            } // if(Directory.Exists(GlobalServicesClass.g_PVSLogConfigPath))
            else // (!Directory.Exists(GlobalServicesClass.g_PVSLogConfigPath))
            {
                Invoke(new MethodInvoker(delegate
                {
                    // notify the eventlog
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + st.GetFrame(0).GetMethod().ToString() + "\tNo PVS Config Files found."); 
                }));
            } // if(Directory.Exists(GlobalServicesClass.g_PVSLogConfigPath))
        } // private void bgwCopyPVSLogConfigs_DoWork(object sender, DoWorkEventArgs e)

        /// <summary>
        /// Creates a timestamped zip beside the host folder and adds Manifest.xml at the archive
        /// root. It then adds the host folder's whole tree, with entry names relative to the folder
        /// that holds it.
        /// </summary>
        private void bgwCompressFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            // BeginUpdate and CommitUpdate bracket the adds. SharpZipLib records each Add and
            // writes the archive at CommitUpdate, so the source files must still exist at that
            // point.
            ZipFile fz;
            if (IsExist)
            {
                // create file name for zip file
                GlobalServicesClass.g_zipFileName = String.Format("PVS_Server_" + GlobalSystemInfoClass.g_hostName + "_{0:yyyyMMddhhmmtt}.zip", DateTime.Now);

                // The zip is created in data, the parent of the PVS-<host> folder being zipped, so
                // the archive is never inside the tree it reads.
                fz = ZipFile.Create(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\" + GlobalServicesClass.g_zipFileName);
                fz.BeginUpdate();
                
                // Manifest.xml is added at the archive root. Because it also sits inside the
                // zipped folder, addFolderToZip adds it a second time under PVS-<host>\.
                fz.Add(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName.ToString() + "\\Manifest.xml", "Manifest.xml");

                // The trailing backslash matters. Stripping this prefix in addFolderToZip leaves
                // names like "PVS-<host>\SysInfo.csv" with no leading separator.
                string rootFolder = GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\";
                string folderToZip = GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\" + "PVS-" + GlobalSystemInfoClass.g_hostName.ToString();
                addFolderToZip(fz, rootFolder, folderToZip);

                fz.CommitUpdate();
                fz.Close();
            }
            else
            {
                // create file name for zip file
                GlobalServicesClass.g_zipFileName = String.Format(
                        "PVS_Server_" + GlobalSystemInfoClass.g_hostName + "_{0:yyyyMMddhhmmtt}.zip", DateTime.Now);

                // The host folder and the zip both sit beside the executable, so the zip is again
                // outside the folder tree being read.
                string folderToZip = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalSystemInfoClass.g_hostName;

                fz = ZipFile.Create(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + GlobalServicesClass.g_zipFileName);
                fz.BeginUpdate();

                fz.Add(Path.GetDirectoryName(Application.ExecutablePath) + "\\" +  GlobalSystemInfoClass.g_hostName + "\\Manifest.xml", "Manifest.xml");

                // Ends in a backslash for the same prefix-stripping reason as in the other layout.
                string rootFolder = Path.GetDirectoryName(Application.ExecutablePath) + "\\";
                
                addFolderToZip(fz, rootFolder, folderToZip);

                fz.CommitUpdate();
                fz.Close();
            }
        }

        /// <summary>
        /// Copies a file that another writer may hold open, such as a log being written, over the
        /// target, keeping its time. File.Copy refuses a file that is open for writing.
        /// </summary>
        static void CopySharedFile(string source, string target)
        {
            // FileShare.ReadWrite | FileShare.Delete lets this reader open a file that another
            // process has open for writing or deleting. FileMode.Create on the target truncates
            // any earlier copy.
            using (FileStream from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (FileStream to = new FileStream(target, FileMode.Create))
            {
                // Copies whatever the source holds at this moment. Data written by the other
                // writer after this point is not in the copy.
                from.CopyTo(to);
            }
            // Runs after both streams are closed, so the copy's write time is not reset by the
            // stream's final flush.
            File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(source));
        }

        /// <summary>
        /// Recursively mirrors a folder tree into the zip, using paths relative to root as entry
        /// names. root must be a string prefix of folder. For example, root "C:\X\data\" and folder
        /// "C:\X\data\PVS-H" give the directory entry "PVS-H", and a file inside gives
        /// "PVS-H\SysInfo.csv".
        /// </summary>
        public void addFolderToZip(ZipFile f, string root, string folder)
        {
            // A plain string cut, not path logic. It works only because every caller passes a
            // folder that begins with root.
            string relative = folder.Substring(root.Length);
            // When folder equals root, the relative part is empty and no directory entry is added.
            if (relative.Length > 0)
            {
                f.AddDirectory(relative);
            }

            // Adding files of this folder to zip file
            foreach (var file in Directory.GetFiles(folder))
            {
                string relativePath = file.Substring(root.Length);
                // Files are added before subfolders are visited, so each folder's files are listed
                // before its children.
                f.Add(file, relativePath);
            }
            // Adding subFolder to zipFile
            foreach (var subfolder in Directory.GetDirectories(folder))
            {
                // The same root is passed down so that entry names stay relative to the top,
                // however deep the recursion goes.
                addFolderToZip(f, root, subfolder);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Environment.Exit ends the whole process at once, including any BackgroundWorker
            // still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Deletes the collected files once they are in the zip. It must run after the compress
        /// worker's CommitUpdate, which reads these files.
        /// </summary>
        private void bgwCleanup_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (IsExist)
                {
                    // Removes the whole PVS-<host> folder and everything under it. The zip in data
                    // is left in place.
                    Directory.Delete(GlobalSystemInfoClass.g_systemDrive + "\\ObrotroDiagnostics\\data\\PVS-" + GlobalSystemInfoClass.g_hostName, true);    
                }
                else
                {
                    // In this layout only the g_destPath folder is removed, whichever folder the
                    // copy workers set last. The host folder itself and its other contents stay.
                    Directory.Delete(GlobalServicesClass.g_destPath, true);   
                }
            }
            catch
            {
                // Any failure is swallowed and reported only in the status box and the trace. The
                // message names g_destPath in both layouts.
                Invoke( new MethodInvoker(delegate
                {
                    // Setting SelectionColor before appending colors only the new text. Resetting
                    // it to white afterwards keeps later status lines in the normal color.
                    rtbStatus.SelectionColor = System.Drawing.Color.Red;
                    rtbStatus.AppendText("Exception occured deleteing directory " + GlobalServicesClass.g_destPath + Environment.NewLine);
                    rtbStatus.ScrollToCaret();
                    rtbStatus.SelectionColor = System.Drawing.Color.White;
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + "Exception occured deleteing directory " + GlobalServicesClass.g_destPath);
                }));
            }
        }

        private void lnkLabelTaas_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start with a web address opens it through the shell's default handler,
            // normally the default browser.
            System.Diagnostics.Process.Start("http://tools.example");
        }

        private void bgwActivityIndicator_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only shows the activity indicator on the UI thread. The worker then finishes at
            // once, so hiding the indicator is left to other code.
            Invoke(new MethodInvoker(delegate
            {
                pbActivityIndicator.Visible = true;
            }));
        }
    } // public partial class frmMain : Form
} // namespace PVSDataCollector
