using System.ServiceProcess;
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Common.HelperClasses
{
  /// <summary>
  /// Static-only helper; every member works on a service by its service name, not its display name.
  /// </summary>
  public sealed class ServiceHelper
  {
    /// <summary>
    /// Private constructor so the class is never instantiated.
    /// </summary>
    private ServiceHelper()
    {
    }

    /// <summary>
     /// Checks is service already registered and defined
     /// </summary>
    static public bool CheckServiceExists(string serviceName)
    {

      // GetServices lists the installed services; a name not in the list means the service is not
      // installed.
      ServiceController[] scList = ServiceController.GetServices();
      foreach (ServiceController scTemp in scList)
      {
        string serviceNameTemp = scTemp.ServiceName;
        // Service names are matched case-insensitively.
        if (String.Compare(serviceNameTemp, serviceName, true) == 0)
          return true;

      }

      return false;
    }


    static public bool ConfigureServiceStart(string serviceName, ServiceStartMode mode)
    {
      if (!CheckServiceExists(serviceName))
      {
        return false;
      }
      // ServiceStartMode values not handled below, such as Boot or System, leave startMode at 0.
      int startMode = 0;

      switch (mode)
      {
        case ServiceStartMode.Automatic:
          startMode = (int)NativeMethods.ServiceAutoStart;
          break;
        case ServiceStartMode.Disabled:
          startMode = (int)NativeMethods.ServiceDisableStart;
          break;
        case ServiceStartMode.Manual:
          startMode = (int)NativeMethods.ServiceManualStart;
         break;
      }

       // SC_MANAGER_ALL_ACCESS
       IntPtr sc_handle = NativeMethods.OpenSCManager(null, null, 0xF003Fu);

      if (sc_handle == IntPtr.Zero)
        Console.WriteLine("Open Service Manager Error");

      IntPtr svc_handle = NativeMethods.OpenService(
        sc_handle, 
        serviceName,
        NativeMethods.ServiceQueryConfig | NativeMethods.ServiceChangeConfig);

      if (svc_handle == IntPtr.Zero)
          Console.WriteLine("Open Service Error Service:" + serviceName);

    

      // -1 is SERVICE_NO_CHANGE
      bool changed = NativeMethods.ChangeServiceConfig(
        svc_handle, 
        -1,
        startMode,
        -1,
        null, 
         null,
          (IntPtr)0, null, null, null, null);
      
      if (!changed)
      {
        // The error code is read straight after ChangeServiceConfig, before another call can
        // overwrite the thread's last error.
        int nError = Marshal.GetLastWin32Error();
        Console.WriteLine(" Failed call to ChangeServiceConfig changing Service " + serviceName
          + " mode to " + startMode + " error " + nError);
      }



      NativeMethods.CloseServiceHandle(svc_handle);
      NativeMethods.CloseServiceHandle(sc_handle);
      // True only when the configuration call succeeded; a failure is also written to the console.
      return changed;
    }
   

    /// <summary>
    /// Installs the specified service name.
    /// </summary>
    /// <param name="name">Name of the service.</param>
    /// <param name="displayName">The display name of the service</param>
    /// <param name="path">The path.</param>
    static public bool InstallService(string name, string displayName, string path)
    {

      bool serviceInstalled = false;
      // CreateService is never attempted for an executable path that does not exist.
      if (!System.IO.File.Exists(path))
      {
        return false;
      }
      // Only create-service rights on the manager are requested here.
      IntPtr serviceManagerHandle = NativeMethods.OpenSCManager(
      null,
      null,
      NativeMethods.SCManagerCreateService);
      // Now we try to open the SC_MANAGER
      if (System.IntPtr.Zero != serviceManagerHandle)
      {
        // And if we do, we create our service.
        IntPtr handle = NativeMethods.CreateService(
            serviceManagerHandle, // Handle from OpenSCManager
            name, // Service Name
            displayName, // Display name
            NativeMethods.ServiceAllAccess, // Control options
            NativeMethods.ServiceWin32OwnProcess, // Service type
            NativeMethods.ServiceAutoStart, // When to start the service
            NativeMethods.ServiceErrorNormal, // What happens if it crashes
            path, // Exe path
            null, // no load order group
            (System.IntPtr)0, // no tag identifier
            null, // no dependencies
            null, // LocalSystem account
            null); // no password
        // so, if the service was installed handle will be !null
        if (System.IntPtr.Zero != handle)
        {         
         
          //clean up
          NativeMethods.CloseServiceHandle(handle);
           // True only when CreateService returned a handle; the handle is closed at once since
           // nothing else here uses it.
           serviceInstalled = true;
        }
        NativeMethods.CloseServiceHandle(serviceManagerHandle);
      }
      return serviceInstalled;
    }


    /// <summary>
    ///Named IsServiceRunning will only return true when service is Starting or Running,
    ///or when the service does not exist
    /// </summary>
    static public bool IsServiceRunning(string serviceName)
    {
      if (!CheckServiceExists(serviceName))
      {
        // A service that is not installed counts as running, so callers waiting for it to stop or
        // start do not block on it.
        return true;
      }

      ServiceController scService = null;
      try
      {
        scService = new ServiceController(serviceName);

      }
      catch (ArgumentException)
      {
        return false;
      }
      try
      {
        // StartPending counts as running, so a service still starting is reported as running.
        if ((scService.Status == ServiceControllerStatus.StartPending) ||
        (scService.Status == ServiceControllerStatus.Running))
        {
          return true;
        }
      }
      finally
      {
        scService.Dispose();
      }
      return false;
    }
    

    /// <summary>
    ///Named IsServiceInRunning will only return true when service is Running
    /// </summary>
    static public bool IsServiceInRunning(string serviceName)
    {
      ServiceController scService = null;
      try
      {
        // Unlike IsServiceRunning, there is no existence check first. A missing service yields
        // false, here or when Status is read.
        scService = new ServiceController(serviceName);

      }
      catch (ArgumentException)
      {
        return false;
      }
      try
      {
        if ((scService.Status == ServiceControllerStatus.Running))
        {
          return true;
        }
      }
      catch (InvalidOperationException)
      {
        return false;
      }
      finally
      {
        scService.Dispose();
      }
      return false;
    }


    static public bool StartStopService(string serviceName, bool start)
    {
      if (!CheckServiceExists(serviceName))
      {
        return false;
      }
      ServiceController scService = null;
      try
      {
        scService = new ServiceController(serviceName);
      
      }
      catch (ArgumentException)
      {
        return false;
      }

      try
      {
        // count the rest of the timeout
        DateTime timeout;

        // only start the service if its neither started nor about to start
        if (start && (scService.Status != ServiceControllerStatus.StartPending &&
          scService.Status != ServiceControllerStatus.Running))
        {
          scService.Start();
          // The wait is bounded at ten minutes; at one refresh per 500 ms that is up to about 1200
          // polls before giving up with false.
          timeout = DateTime.Now.AddMinutes(10.0);
          // wait half a second to give it a chance to start and then refresh
          while ((DateTime.Now < timeout) && (scService.Status != ServiceControllerStatus.Running))
          {
            System.Threading.Thread.Sleep(500);
            scService.Refresh();
          }

          if (scService.Status != ServiceControllerStatus.Running)
          {
            return false;
          }

        }
          // only stop the service if its neither stopped nor about to stop
          else if (!start && (scService.Status != ServiceControllerStatus.StopPending &&
            scService.Status != ServiceControllerStatus.Stopped))
          {
          
            // stop the service...
            scService.Stop();
            // Stopping gets a shorter three-minute bound, about 360 polls at 500 ms each.
            timeout = DateTime.Now.AddMinutes(3.0);
            // wait half a second to give it a chance to stop and then refresh
            while ((DateTime.Now < timeout) && (scService.Status != ServiceControllerStatus.Stopped))
            {
              System.Threading.Thread.Sleep(500);
              scService.Refresh();
            }
            if (scService.Status != ServiceControllerStatus.Stopped)
              return false;
          }
      }
      catch (System.ComponentModel.Win32Exception)
      {
        return false;
      }
      catch (InvalidOperationException)
      {
        return false;
      }
      finally
      {
        // The controller is disposed on every path out of the try, including the early false
        // returns.
        scService.Dispose();
      }
      return true;
    }



  }
}
