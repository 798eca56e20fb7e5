/*
 * Declares the Unicode (W) advapi32 entry points for opening the service control manager, opening
 * or creating a service, changing a service's configuration and closing handles, along with the
 * access, type, start and error-control flags passed to them. Handles come back as IntPtr, with
 * IntPtr.Zero on failure, and SetLastError lets the caller read the Win32 error through
 * Marshal.GetLastWin32Error. The manager handle has to be opened first, with the right the next
 * call needs, because OpenService and CreateService take it. Each handle from these calls is
 * released with CloseServiceHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Common.HelperClasses
{
  /// <summary>
  /// The advapi32 service control manager calls and constants that ServiceHelper uses.
  /// </summary>
  internal static class NativeMethods
  {
    internal const uint SCManagerCreateService = 0x0002;    // SC_MANAGER_CREATE_SERVICE
    internal const uint ServiceQueryConfig = 0x0001;        // SERVICE_QUERY_CONFIG
    internal const uint ServiceChangeConfig = 0x0002;       // SERVICE_CHANGE_CONFIG
    internal const uint ServiceAllAccess = 0xF01FF;         // SERVICE_ALL_ACCESS
    internal const uint ServiceWin32OwnProcess = 0x0010;    // SERVICE_WIN32_OWN_PROCESS
    internal const uint ServiceAutoStart = 0x0002;          // SERVICE_AUTO_START
    internal const uint ServiceManualStart = 0x0003;        // SERVICE_DEMAND_START
    internal const uint ServiceDisableStart = 0x0004;       // SERVICE_DISABLED
    internal const uint ServiceErrorNormal = 0x0001;        // SERVICE_ERROR_NORMAL

    [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

    [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

    /// <summary>
    /// Unlike CreateService, the type, start and error arguments are int, so the uint constants
    /// need a cast. A null string argument leaves that setting unchanged.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool ChangeServiceConfig(IntPtr service, int serviceType, int startType, int errorControl,
      string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
      string serviceStartName, string password, string displayName);

    [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName,
      uint desiredAccess, uint serviceType, uint startType, uint errorControl, string binaryPathName,
      string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

    /// <summary>
    /// UnmanagedType.Bool marshals the 4-byte Win32 BOOL result.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CloseServiceHandle(IntPtr scObject);
  }
}
