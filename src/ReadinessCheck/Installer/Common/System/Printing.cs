using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Installer.Common.Native;
using Installer.Common.Objects;
using DalroTo.DotPrint.Printing;
using DalroTo.DotPrint.VLayer;

namespace Installer.Common.System
{
    public class Printing
    {
        /// <summary>
        /// Delete all printers using a given driver
        /// </summary>
        /// <param name="driverName">Name of the driver which the printer uses</param>
        /// <returns></returns>
        public static bool DeletePrinterByDriverName(string driverName)
        {
            try
            {
                // Errors for individual printers are logged and skipped, so true means the
                // enumeration finished, not that every printer was deleted.
                Objects.Printer.GetAllPrinters(Objects.PrinterFilter.DriverName, driverName).ForEachWithCatch(p =>
                    {
                        p.Delete();
                    },
                    e => {Logging.LogError(e.Message);});

                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Execute PrintUIEntry function from winspool.drv
        /// </summary>
        /// <param name="command">Commands for PrintUIEntry</param>
        public static void ExecutePrintUICommand(string command)
        {
            var ret = NativeMethods.PrintUIEntry(IntPtr.Zero, IntPtr.Zero, command, 0);
            // Read straight after the native call, before any other call can overwrite the last
            // error.
            var error = Marshal.GetLastWin32Error();

            Logging.LogInfo($"Exitcode: {ret}");
            // A nonzero return is treated as failure here.
            if (ret != 0)
            {
                throw new Exception(new Win32Exception(error).Message);
            }
        }

        /// <summary>
        /// Disable VLayer for all VLPrinters on server
        /// This function may take up to some minutes
        /// </summary>
        /// <param name="server">Server name</param>
        public static void DisableVLayer(string server)
        {
            var printerList = new PrinterList(server);
            if (!printerList.Load())
            {
                throw new Exception($"ErrorCode: {printerList.LastError.OsErrorCode} Message: {printerList.LastError.OsErrorText}");
            }
            
            Logging.LogInfo("Successfully retrieved printer list.");
            var vlayer = new VLayer();
            // Only printers that report IsVLPrinter are touched; a failure on one printer is
            // logged and the rest continue.
            printerList.Printers.FindAll(p => p.IsVLPrinter).ForEach(p =>
            {
                Logging.LogTrace("Disable VLayer for printer {0}", p.Name);
                if (!vlayer.DisableVLayer(p, true, false))
                {
                    Logging.LogError("ErrorCode: {0} Message: {1}", vlayer.LastVLayerError);
                }
            });
        }
    }
}
