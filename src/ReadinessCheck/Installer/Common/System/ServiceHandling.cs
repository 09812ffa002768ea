/*
 * Controls Windows services and checks local TCP ports for the installer. Starting, stopping and
 * restarting go through ServiceController and wait up to a caller-given number of milliseconds for
 * the target state. The startup type can be changed in two ways: by writing the service's Start
 * and DelayedAutostart registry values through RegistryEx, or through the Service Control Manager
 * with ChangeServiceConfig. Most methods catch and log exceptions and return a bool instead of
 * throwing, and several bracket their work with Logging.LogStart and a LogStop in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Installer.Common.Native;
using Installer.Common.Objects;
using Microsoft.Win32;

namespace Installer.Common.System
{
    public class ServiceHandling
    {
        /// <summary>
        /// Startet einen Windows-Dienst
        /// </summary>
        /// <param name="serviceName">Name des Services</param>
        /// <param name="timeout">Zeitüberschreitung in Millisekunden</param>
        /// <returns>TRUE, wenn starten erfolgreich</returns>
        public static bool StartService(string serviceName, double timeout)
        {
            Logging.LogStart();
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // timeout is in milliseconds, so 30000 gives a 30-second wait. WaitForStatus
                    // throws System.ServiceProcess.TimeoutException if Running is not reached in
                    // time, and the inner catch turns that into false.
                    TimeSpan serviceTimeout = TimeSpan.FromMilliseconds(timeout);

                    try
                    {
                        // Any status other than Running, including a pending state, takes the
                        // Start path. A service that is already running only gets a log entry and
                        // still counts as success.
                        if (service.Status != ServiceControllerStatus.Running)
                        {
                            Logging.LogInfo(String.Format("Status of service '{0}' = {1}", service, service.Status));
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, serviceTimeout);
                        }
                        else
                        {
                            Logging.LogInfo(String.Format("Service '{0}' already started.", serviceName));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex.Message);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                // LogStop runs on every path, including the early returns from both catch blocks.
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Beendet einen Windows-Dienst
        /// </summary>
        /// <param name="serviceName">Name des Services</param>
        /// <param name="timeout">Zeitüberschreitung in Millisekunden</param>
        /// <returns>TRUE, wenn starten erfolgreich</returns>
        public static bool StopService(string serviceName, double timeout)
        {
            Logging.LogStart();
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    TimeSpan serviceTimeout = TimeSpan.FromMilliseconds(timeout);
                    try
                    {
                        // Any status other than Stopped, including StopPending, leads to Stop. A
                        // service that cannot be stopped makes Stop throw, which is logged
                        // together with its stack trace and returns false.
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            Logging.LogInfo(String.Format("Status of service '{0}' = '{1}'", service.DisplayName, service.Status));
                            Logging.LogInfo(String.Format("CanStop: {0} CanShutdown: {1}", service.CanStop, service.CanShutdown));

                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, serviceTimeout);
                        }
                        else
                        {
                            Logging.LogInfo(String.Format("Service '{0}' already stopped.", serviceName));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(String.Format("{0} {1}", ex.StackTrace, ex.Message));
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Startet einen Windows-Dienst neu
        /// </summary>
        /// <param name="serviceName">Name des Services</param>
        /// <param name="timeout">Zeitüberschreitung in Millisekunden</param>
        /// <param name="startDependentServices">Flag</param>
        /// <returns>TRUE, wenn starten erfolgreich</returns>
        public static bool RestartService(string serviceName, double timeout, bool startDependentServices)
        {
            try
            {
                bool success = true;
                using (ServiceController service = new ServiceController(serviceName))
                {
                    TimeSpan serviceTimeout = TimeSpan.FromMilliseconds(timeout);
                    // Dependents are read and filtered before the main service is touched.
                    // ServiceController.Stop also stops running dependents, and after that their
                    // earlier Running state could no longer be seen.
                    ServiceController[] dependentServices = service.DependentServices;

                    List<ServiceController> activeDependentServices = new List<ServiceController>();

                    // Get list of all running dependendt services
                    foreach (ServiceController dependentService in dependentServices)
                    {
                        // Only dependents that are Running at this moment are remembered. Stopped,
                        // paused or pending ones are not started afterwards.
                        if (dependentService.Status == ServiceControllerStatus.Running)
                        {
                            Logging.LogInfo(String.Format("Found dependent service: {0}", dependentService.DisplayName));
                            activeDependentServices.Add(dependentService);
                        }
                    }

                    try
                    {
                        // Stop service if it's running
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, serviceTimeout);
                        }

                        // Start service
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, serviceTimeout);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex.Message);
                        // A failed stop or start sets success to false but does not return, so the
                        // dependents are still started when the caller asked for it.
                        success = false;
                    }

                    // Restart dependent services
                    if (startDependentServices)
                    {
                        foreach (ServiceController activeDependentService in activeDependentServices)
                        {
                            try
                            {
                                Logging.LogInfo(String.Format("Starting dependent service: {0}", activeDependentService.DisplayName));
                                // Dependents are started without waiting for Running. A failure on
                                // one is logged and skipped so the rest still start, and these
                                // failures do not change the returned value.
                                activeDependentService.Start();
                            }
                            catch (Exception ex)
                            {
                                Logging.LogError(ex.Message);
                            }
                        }
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Ändert den Starttyp eines Windows-Dienstes über Registry-Schlüssel
        /// </summary>
        /// <param name="serviceName">Name des Services</param>
        /// <param name="serviceStartupType">Zu setzender Service-Startup-Type</param>
        /// <returns>TRUE, wenn das ändern des Starttyps erfolgreich</returns>
        public static bool ChangeServiceStartupType(string serviceName, ServiceStartupType serviceStartupType)
        {
            Logging.LogStart();
            bool delayedStart = false;
            // The values follow the registry Start convention: 2 automatic, 3 manual, 4 disabled.
            // Delayed is automatic (2) plus DelayedAutostart = 1. A value not matched by the
            // switch keeps the default of 2.
            int startType = 2; // automatic

            switch (serviceStartupType)
            {
                case ServiceStartupType.Automatic: startType = 2;
                break;
                case ServiceStartupType.Delayed: startType = 2; delayedStart = true;
                break;
                case ServiceStartupType.Manual: startType = 3;
                break;
                case ServiceStartupType.Disabled: startType = 4;
                break;
            }

            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    const string serviceKey = @"SYSTEM\CurrentControlSet\services\";

                    // Reading Status throws for an unknown service name. That exception is caught
                    // below and the method returns false before any registry value is written, so
                    // the controller works as an existence check.
                    Logging.LogInfo(String.Format("Service status: {0}", Enum.GetName(typeof (ServiceControllerStatus), service.Status)));


                    // Start is written as a DWORD under
                    // HKLM\SYSTEM\CurrentControlSet\services\<name>, with overwrite true, so an
                    // existing value is replaced.
                    RegistryEx.CreateRegistryValue(Registry.LocalMachine, serviceKey + serviceName, "Start", startType, true, RegistryValueKind.DWord);

                    // DelayedAutostart = 1 is written only for the Delayed choice, as a DWORD with
                    // overwrite true.
                    if (startType == 2 && delayedStart)
                    {
                        RegistryEx.CreateRegistryValue(Registry.LocalMachine, serviceKey + serviceName, "DelayedAutostart", 1, true, RegistryValueKind.DWord);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// This overload changes the start type through the Service Control Manager instead of the
        /// registry. The ServiceStartMode value is cast directly to the native dwStartType, where
        /// Automatic is 2, Manual 3 and Disabled 4.
        /// </summary>
        public static bool ChangeServiceStartupType(string serviceName, ServiceStartMode serviceStartMode)
        {
            Logging.LogStart();
            IntPtr hScm = IntPtr.Zero;
            IntPtr hSvc = IntPtr.Zero;

            try
            {
                // Oeffnen des Service-Control-Managers mit den rechten SC_MANAGER_...
                hScm = NativeMethods.OpenSCManager(null, null, (uint) NativeMethods.ManagerAccess.SC_MANAGER_ALL_ACCESS);

                if (hScm.Equals(IntPtr.Zero))
                {
                    Logging.LogError("Open Service Manager failed.");
                    return false;
                }

                Logging.LogInfo("Service Manager was successfully opened.");

                // Oeffnen des Services mit den rechten SERVICE_...
                hSvc = NativeMethods.OpenService(hScm, serviceName,
                                                 (uint) (NativeMethods.ServiceAccessRights.SERVICE_QUERY_CONFIG |
                                                         NativeMethods.ServiceAccessRights.SERVICE_CHANGE_CONFIG));

                // OpenService returns IntPtr.Zero for an unknown name or missing rights. The early
                // return still runs the finally, which closes the manager handle that was already
                // opened.
                if (hSvc == IntPtr.Zero)
                {
                    Logging.LogError("Open Service failed.");
                    return false;
                }

                Logging.LogInfo("Service was successfully opened.");

                // SERVICE_NO_CHANGE for service type and error control, together with null for
                // path, group, tag, dependencies, account, password and display name, leaves every
                // setting except the start type as it is.
                if (!NativeMethods.ChangeServiceConfig(hSvc, NativeMethods.SERVICE_NO_CHANGE, (uint) serviceStartMode,
                                                       NativeMethods.SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null,
                                                       null))
                {
                    // The Win32 error is read right after the failed call, before any other native
                    // call can replace the thread's last-error value.
                    Win32Exception w32Ex = new Win32Exception(Marshal.GetLastWin32Error());

                    Logging.LogError("Starting service failed with error: {0}", w32Ex.Message);
                    return false;
                }
               
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                // Handles are closed service first, then manager, and each only if it was opened,
                // so any early return releases exactly what was obtained.
                if (!hSvc.Equals(IntPtr.Zero))
                {
                    NativeMethods.CloseServiceHandle(hSvc);
                }
                if (!hScm.Equals(IntPtr.Zero))
                {
                    NativeMethods.CloseServiceHandle(hScm);
                }
                Logging.LogStop();
            }
        }

        public static bool CheckServiceStarted(string serviceName)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                bool result = false;
                try
                {
                    Logging.LogInfo(String.Format("'{0}' service status = '{1}'", serviceName, service.Status));
                    // Only Running counts as started, so StartPending or Paused return false. An
                    // unknown service name makes Status throw, which is logged and also yields
                    // false.
                    if (service.Status.Equals(ServiceControllerStatus.Running))
                    {
                        result = true;
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex.Message);
                    return false;
                }
            }
        }

        public static bool CheckPortAvailability(int port)
        {
            Logging.LogStart();
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Only the machine's active TCP listeners are checked, so a port held only by
                    // an outgoing connection or a UDP socket is not detected here.
                    foreach (IPEndPoint ip in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
                    {
                        if (ip.Port == port)
                        {
                            Logging.LogWarn("Port {0} is already in use.", port);
                            return false;
                        }
                    }
                    Logging.LogInfo("Port {0} is available.", port);
                    return true;
                }
            }
            catch (SocketException sEx)
            {
                Logging.LogError(sEx.Message);
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return true;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        public static int CheckPortAndReturnNewIfUsed(int port)
        {
            // Probes upward one port at a time, re-reading the listener table on each probe. For
            // example, with 8080 and 8081 taken and 8082 free, a start of 8080 returns 8082.
            while (!CheckPortAvailability(port))
            {
                port++;
            }
            return port;
        }
    }
}
