/*
 * Keeps state shared across the collector in private static string fields, each starting as ""
 * rather than null. Most of them are exposed through public static properties whose getters and
 * setters only read or overwrite the field, with no checks and no locks. The class is a private
 * type nested in frmMain, so those properties are reachable only from code inside frmMain. Every
 * member is static, so one value per field serves the whole process however many forms exist. The
 * fields hold path and file-name slots, eight groups of per-service text (CDFMonitor, BNBOOTP,
 * BNPXE, BNAbs, SS, StS, BNTFTP and PVSTSB) and a zip file name; nothing here orders the calls, a
 * value reads as "" until some caller sets it, and the last write wins.
 */
using System.ServiceModel;
using System.Windows.Forms;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;

using System.IO;

using System.Management;
using System.ServiceProcess;

using ICSharpCode.SharpZipLib.Zip;           // Allows Us To Use ZIP File Objects

namespace PVSDataCollector
{
    public partial class frmMain : Form
    {
        private partial class GlobalServicesClass
        {
            /// <summary>
            /// None of the fields from here through p_destPath has a property in this part, so only
            /// code inside GlobalServicesClass, in any of its partial parts, can read or change
            /// them.
            /// </summary>
            private static string p_ProvisioningServerTargetDir = "";
            private static string p_PVSLogPath = "";
            private static string p_PVSLogConfigPath = "";
            private static string p_CDFMonitorPath = "";
            private static string p_ConfigWizLogPath = "";
            private static string p_AdditionalConfigFilesPath = "";
            private static string p_BNAbspath = "";
            private static string p_fileName = "";
            private static string p_destPath = "";
            /// <summary>
            /// p_destFile is the one file slot with a public property, g_destFile, so it is the
            /// only one of these that the rest of frmMain can set.
            /// </summary>
            private static string p_destFile = "";

            /// <summary>
            /// The CDFMonitor group holds seven strings rather than six: p_CDFMonitorServiceName
            /// sits beside p_CDFMonitorsvcName with nothing linking them, so writing one leaves the
            /// other unchanged.
            /// </summary>
            private static string p_CDFMonitorsvcDisplayName = "";
            private static string p_CDFMonitorsvcName = "";
            /// <summary>
            /// Status, start type and the delayed-start flag are kept as text, not as enums or
            /// bools, so a reader gets back exactly the string written and must parse it itself; an
            /// unset slot reads as "", which bool.Parse, for one, rejects with a FormatException.
            /// </summary>
            private static string p_CDFMonitorsvcStatus = "";
            private static string p_CDFMonitorstartType = "";
            private static string p_CDFMonitorLogonAs = "";
            private static string p_CDFMonitorDelayedAutoStart = "";
            private static string p_CDFMonitorServiceName = "";

            /// <summary>
            /// From here on, each group has the same six slots in the same order (display name,
            /// service name, status, start type, LogonAs and delayed-start flag) and differs only
            /// in its prefix.
            /// </summary>
            private static string p_BNBOOTPsvcDisplayName = "";
            private static string p_BNBOOTPsvcName = "";
            private static string p_BNBOOTPsvcStatus = "";
            private static string p_BNBOOTPstartType = "";
            private static string p_BNBOOTPLogonAs = "";
            private static string p_BNBOOTPDelayedAutoStart = "";

            /// <summary>
            /// Like every group, the BNPXE fields are set one at a time and independently, so a
            /// reader can meet a half-filled group, for example a name already set while its status
            /// is still "".
            /// </summary>
            private static string p_BNPXEsvcDisplayName = "";
            private static string p_BNPXEsvcName = "";
            private static string p_BNPXEsvcStatus = "";
            private static string p_BNPXEstartType = "";
            private static string p_BNPXELogonAs = "";
            private static string p_BNPXEDelayedAutoStart = "";

            /// <summary>
            /// These BNAbs service fields are separate from p_BNAbspath above; setting one never
            /// touches the other.
            /// </summary>
            private static string p_BNAbssvcDisplayName = "";
            private static string p_BNAbssvcName = "";
            private static string p_BNAbssvcStatus = "";
            private static string p_BNAbsstartType = "";
            private static string p_BNAbsLogonAs = "";
            private static string p_BNAbsDelayedAutoStart = "";

            /// <summary>
            /// SS and the StS group below differ by one letter in their prefix and each keeps its
            /// own six fields, so a property picked for one reads and writes nothing of the other.
            /// </summary>
            private static string p_SSsvcDisplayName = "";
            private static string p_SSsvcName = "";
            private static string p_SSsvcStatus = "";
            private static string p_SSstartType = "";
            private static string p_SSLogonAs = "";
            private static string p_SSDelayedAutoStart = "";

            private static string p_StSsvcDisplayName = "";
            private static string p_StSsvcName = "";
            private static string p_StSsvcStatus = "";
            private static string p_StSstartType = "";
            private static string p_StSLogonAs = "";
            private static string p_StSDelayedAutoStart = "";

            /// <summary>
            /// The BNTFTP group follows the same six-slot layout as the groups before it.
            /// </summary>
            private static string p_BNTFTPsvcDisplayName = "";
            private static string p_BNTFTPsvcName = "";
            private static string p_BNTFTPsvcStatus = "";
            private static string p_BNTFTPstartType = "";
            private static string p_BNTFTPLogonAs = "";
            private static string p_BNTFTPDelayedAutoStart = "";

            /// <summary>
            /// PVSTSB is the eighth and last per-service group.
            /// </summary>
            private static string p_PVSTSBsvcDisplayName = "";
            private static string p_PVSTSBsvcName = "";
            private static string p_PVSTSBsvcStatus = "";
            private static string p_PVSTSBstartType = "";
            private static string p_PVSTSBLogonAs = "";
            private static string p_PVSTSBDelayedAutoStart = "";

            /// <summary>
            /// p_zipFileName is "" until set, so a reader that gets it before any write should
            /// treat empty as no name chosen yet.
            /// </summary>
            private static string p_zipFileName = "";

            /// <summary>
            /// Each property from here down is a bare pass-through: the getter returns the static
            /// field and the setter stores value as given, so null, blanks or a relative path are
            /// accepted and handed back unchanged.
            /// </summary>
            public static string g_destFile
            {
                get { return p_destFile; }
                // The write is seen at once by every later reader in the process, since the field
                // is static; no event or flag tells readers that it changed.
                set { p_destFile = value; }
            }

            /// <summary>
            /// g_CDFMonitorServiceName reads and writes p_CDFMonitorServiceName, not
            /// p_CDFMonitorsvcName; g_CDFMonitorsvcName below is the property for the latter.
            /// </summary>
            public static string g_CDFMonitorServiceName
            {
                get { return p_CDFMonitorServiceName; }
                set { p_CDFMonitorServiceName = value; }
            }
            public static string g_CDFMonitorsvcDisplayName
            {
                get { return p_CDFMonitorsvcDisplayName; }
                set { p_CDFMonitorsvcDisplayName = value; }
            }
            public static string g_CDFMonitorsvcName
            {
                get { return p_CDFMonitorsvcName; }
                set { p_CDFMonitorsvcName = value; }
            }
            /// <summary>
            /// The status returned is the text last stored; nothing in this class updates it on its
            /// own, so a reader sees a new value only after some caller sets it again.
            /// </summary>
            public static string g_CDFMonitorsvcStatus
            {
                get { return p_CDFMonitorsvcStatus; }
                set { p_CDFMonitorsvcStatus = value; }
            }
            public static string g_CDFMonitorstartType
            {
                get { return p_CDFMonitorstartType; }
                set { p_CDFMonitorstartType = value; }
            }
            public static string g_CDFMonitorLogonAs
            {
                get { return p_CDFMonitorLogonAs; }
                set { p_CDFMonitorLogonAs = value; }
            }
            /// <summary>
            /// An unset delayed-start value reads as "", so a caller that parses it has to decide
            /// what empty means before parsing.
            /// </summary>
            public static string g_CDFMonitorDelayedAutoStart
            {
                get { return p_CDFMonitorDelayedAutoStart; }
                set { p_CDFMonitorDelayedAutoStart = value; }
            }



            /// <summary>
            /// The BNBOOTP properties map one to one onto the fields of that name, with g_ in place
            /// of p_.
            /// </summary>
            public static string g_BNBOOTPsvcDisplayName
            {
                get { return p_BNBOOTPsvcDisplayName; }
                set { p_BNBOOTPsvcDisplayName = value; }
            }
            public static string g_BNBOOTPsvcName
            {
                get { return p_BNBOOTPsvcName; }
                set { p_BNBOOTPsvcName = value; }
            }
            public static string g_BNBOOTPsvcStatus
            {
                get { return p_BNBOOTPsvcStatus; }
                set { p_BNBOOTPsvcStatus = value; }
            }
            public static string g_BNBOOTPstartType
            {
                get { return p_BNBOOTPstartType; }
                set { p_BNBOOTPstartType = value; }
            }
            public static string g_BNBOOTPLogonAs
            {
                get { return p_BNBOOTPLogonAs; }
                set { p_BNBOOTPLogonAs = value; }
            }
            public static string g_BNBOOTPDelayedAutoStart
            {
                get { return p_BNBOOTPDelayedAutoStart; }
                set { p_BNBOOTPDelayedAutoStart = value; }
            }



            /// <summary>
            /// The BNPXE properties follow the same one-to-one mapping onto their fields.
            /// </summary>
            public static string g_BNPXEsvcDisplayName
            {
                get { return p_BNPXEsvcDisplayName; }
                set { p_BNPXEsvcDisplayName = value; }
            }
            public static string g_BNPXEsvcName
            {
                get { return p_BNPXEsvcName; }
                set { p_BNPXEsvcName = value; }
            }
            public static string g_BNPXEsvcStatus
            {
                get { return p_BNPXEsvcStatus; }
                set { p_BNPXEsvcStatus = value; }
            }
            public static string g_BNPXEstartType
            {
                get { return p_BNPXEstartType; }
                set { p_BNPXEstartType = value; }
            }
            public static string g_BNPXELogonAs
            {
                get { return p_BNPXELogonAs; }
                set { p_BNPXELogonAs = value; }
            }
            public static string g_BNPXEDelayedAutoStart
            {
                get { return p_BNPXEDelayedAutoStart; }
                set { p_BNPXEDelayedAutoStart = value; }
            }


            /// <summary>
            /// g_BNAbssvc… properties map onto the service fields only; p_BNAbspath has no property
            /// here.
            /// </summary>
            public static string g_BNAbssvcDisplayName
            {
                get { return p_BNAbssvcDisplayName; }
                set { p_BNAbssvcDisplayName = value; }
            }
            public static string g_BNAbssvcName
            {
                get { return p_BNAbssvcName; }
                set { p_BNAbssvcName = value; }
            }
            public static string g_BNAbssvcStatus
            {
                get { return p_BNAbssvcStatus; }
                set { p_BNAbssvcStatus = value; }
            }
            public static string g_BNAbsstartType
            {
                get { return p_BNAbsstartType; }
                set { p_BNAbsstartType = value; }
            }
            public static string g_BNAbsLogonAs
            {
                get { return p_BNAbsLogonAs; }
                set { p_BNAbsLogonAs = value; }
            }
            public static string g_BNAbsDelayedAutoStart
            {
                get { return p_BNAbsDelayedAutoStart; }
                set { p_BNAbsDelayedAutoStart = value; }
            }

            /// <summary>
            /// The SS properties touch only the p_SS fields, never the p_StS ones below.
            /// </summary>
            public static string g_SSsvcDisplayName
            {
                get { return p_SSsvcDisplayName; }
                set { p_SSsvcDisplayName = value; }
            }
            public static string g_SSsvcName
            {
                get { return p_SSsvcName; }
                set { p_SSsvcName = value; }
            }
            public static string g_SSsvcStatus
            {
                get { return p_SSsvcStatus; }
                set { p_SSsvcStatus = value; }
            }
            public static string g_SSstartType
            {
                get { return p_SSstartType; }
                set { p_SSstartType = value; }
            }
            public static string g_SSLogonAs
            {
                get { return p_SSLogonAs; }
                set { p_SSLogonAs = value; }
            }
            public static string g_SSDelayedAutoStart
            {
                get { return p_SSDelayedAutoStart; }
                set { p_SSDelayedAutoStart = value; }
            }


            /// <summary>
            /// The StS properties touch only the p_StS fields, never the p_SS ones above.
            /// </summary>
            public static string g_StSsvcDisplayName
            {
                get { return p_StSsvcDisplayName; }
                set { p_StSsvcDisplayName = value; }
            }
            public static string g_StSsvcName
            {
                get { return p_StSsvcName; }
                set { p_StSsvcName = value; }
            }
            public static string g_StSsvcStatus
            {
                get { return p_StSsvcStatus; }
                set { p_StSsvcStatus = value; }
            }
            public static string g_StSstartType
            {
                get { return p_StSstartType; }
                set { p_StSstartType = value; }
            }
            public static string g_StSLogonAs
            {
                get { return p_StSLogonAs; }
                set { p_StSLogonAs = value; }
            }
            public static string g_StSDelayedAutoStart
            {
                get { return p_StSDelayedAutoStart; }
                set { p_StSDelayedAutoStart = value; }
            }


            /// <summary>
            /// The BNTFTP properties map one to one onto the fields of that name.
            /// </summary>
            public static string g_BNTFTPsvcDisplayName
            {
                get { return p_BNTFTPsvcDisplayName; }
                set { p_BNTFTPsvcDisplayName = value; }
            }
            public static string g_BNTFTPsvcName
            {
                get { return p_BNTFTPsvcName; }
                set { p_BNTFTPsvcName = value; }
            }
            public static string g_BNTFTPsvcStatus
            {
                get { return p_BNTFTPsvcStatus; }
                set { p_BNTFTPsvcStatus = value; }
            }
            public static string g_BNTFTPstartType
            {
                get { return p_BNTFTPstartType; }
                set { p_BNTFTPstartType = value; }
            }
            public static string g_BNTFTPLogonAs
            {
                get { return p_BNTFTPLogonAs; }
                set { p_BNTFTPLogonAs = value; }
            }
            public static string g_BNTFTPDelayedAutoStart
            {
                get { return p_BNTFTPDelayedAutoStart; }
                set { p_BNTFTPDelayedAutoStart = value; }
            }

            /// <summary>
            /// The PVSTSB properties are the last per-service group and map one to one onto their
            /// fields.
            /// </summary>
            public static string g_PVSTSBsvcDisplayName
            {
                get { return p_PVSTSBsvcDisplayName; }
                set { p_PVSTSBsvcDisplayName = value; }
            }
            public static string g_PVSTSBsvcName
            {
                get { return p_PVSTSBsvcName; }
                set { p_PVSTSBsvcName = value; }
            }
            public static string g_PVSTSBsvcStatus
            {
                get { return p_PVSTSBsvcStatus; }
                set { p_PVSTSBsvcStatus = value; }
            }
            public static string g_PVSTSBstartType
            {
                get { return p_PVSTSBstartType; }
                set { p_PVSTSBstartType = value; }
            }
            public static string g_PVSTSBLogonAs
            {
                get { return p_PVSTSBLogonAs; }
                set { p_PVSTSBLogonAs = value; }
            }
            public static string g_PVSTSBDelayedAutoStart
            {
                get { return p_PVSTSBDelayedAutoStart; }
                set { p_PVSTSBDelayedAutoStart = value; }
            }

            /// <summary>
            /// g_zipFileName stores and returns the zip name unchanged; no extension or path is
            /// added or checked, so whatever text the caller wrote is what later readers get.
            /// </summary>
            public static string g_zipFileName
            {
                get { return p_zipFileName; }
                set { p_zipFileName = value; }
            }
        }
    }
}
