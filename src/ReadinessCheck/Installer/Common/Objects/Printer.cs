/*
 * Wraps the Windows print spooler for local printers: reading one printer or all of them, adding
 * and deleting printers, and changing a printer's port. Reads use a two-call pattern: the first
 * call asks the spooler how many bytes are needed, and the second fills an unmanaged buffer of
 * that size, from which PrinterInfo level-2 records are marshaled. Every native handle and buffer
 * is released in a finally block, and failures surface as typed exceptions carrying the Win32
 * error message. The PortName setter is the one place where assigning a property reaches the
 * spooler.
 */
using Installer.Common.Error;
using Installer.Common.Native;
using Installer.Common.System;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Installer.Common.Objects
{
    public class Printer : IPrinter
    {
        private string portName;

        public string PrinterName { get; set; }
        public string DriverName { get; set; }
        public string PrintProcessor { get; set; }
        /// <summary>
        /// The setter runs a spooler command that uses the current PrinterName, and keeps the new
        /// value only when that call returns true. Set PrinterName first; in an object initializer,
        /// the order of the assignments matters.
        /// </summary>
        public string PortName
        {
            get => portName;
            set
            {
                if (ChangePrinterPort(value))
                {
                    portName = value;
                }
            }
        }

        public IntPtr SecurityDescriptor { get; set; }
        public string Comment { get; set; }
        public string ShareName { get; set; }
        public PRINTER_ATTRIBUTES Attributes { get; set; }

        public Printer() { }

        /// <summary>
        /// The port is stored straight into the field, so building a Printer from spooler data
        /// issues no port change call.
        /// </summary>
        private Printer(PrinterInfo pInfo)
        {
            Attributes = pInfo.Attributes;
            Comment = pInfo.pComment;
            PrinterName = pInfo.pPrinterName;
            DriverName = pInfo.pDriverName;
            PrintProcessor = pInfo.pPrintProcessor;
            portName = pInfo.pPortName;
            SecurityDescriptor = pInfo.pSecurityDescriptor;
            ShareName = pInfo.pShareName;
        }

        /// <summary>
        /// Level 2 asks for the full PrinterInfo record. The first GetPrinter call passes no buffer
        /// only to learn the size in needed. If needed stays 0, or the second call fails, the
        /// method throws GetPrinterException with the error code captured straight after the native
        /// call.
        /// </summary>
        public static IPrinter Open(string printerName)
        {
            IntPtr hPrinter = IntPtr.Zero;
            IntPtr printerInfo = IntPtr.Zero;
            PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS();
            NativeMethods.OpenPrinter(printerName, out hPrinter, printerDefaults);
            uint needed = 0;
            int lastError = 0;
            try
            {
                NativeMethods.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, ref needed);
                lastError = Marshal.GetLastWin32Error();
                if (needed > 0)
                {
                    Logging.LogInfo("Retrieving printer information.");
                    printerInfo = Marshal.AllocHGlobal((int)needed);
                    bool success = NativeMethods.GetPrinter(hPrinter, 2, printerInfo, needed, ref needed);
                    lastError = Marshal.GetLastWin32Error();
                    if (success)
                    {
                        Logging.LogInfo("Successfully retrieved printer information.");
                        // PtrToStructure copies the record's string fields into managed strings,
                        // so the names survive after the finally block frees the buffer.
                        PrinterInfo pi = (PrinterInfo)Marshal.PtrToStructure(printerInfo, typeof(PrinterInfo));
                        return new Printer(pi);
                    }
                }
                Logging.LogInfo("Retrieving printer information failed.");
                throw new GetPrinterException(new Win32Exception(lastError).Message);
            }
            finally
            {
                if (!printerInfo.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(printerInfo);
                }
                if (!hPrinter.Equals(IntPtr.Zero))
                {
                    NativeMethods.ClosePrinter(hPrinter);
                }
            }
        }

        /// <summary>
        /// Adds a printer on the local machine (null server name) at level 2, using the interface's
        /// properties. The returned handle is needed only to confirm success and is closed at once.
        /// </summary>
        public static void Create(IPrinter printer)
        {
            IntPtr phPrinter = IntPtr.Zero;
            try
            {
                PrinterInfo pInfo = new PrinterInfo
                {
                    pPrinterName = printer.PrinterName,
                    pPortName = printer.PortName,
                    pDriverName = printer.DriverName,
                    pPrintProcessor = printer.PrintProcessor,
                    pComment = printer.Comment,
                    Attributes = printer.Attributes,
                    pShareName = printer.ShareName,
                    pSecurityDescriptor = printer.SecurityDescriptor
                };
                phPrinter = NativeMethods.AddPrinter(null, 2, ref pInfo);
            }
            finally
            {
                // Because this check sits in finally, a zero handle always ends in
                // AddPrinterException. That exception replaces any exception thrown earlier inside
                // try.
                if (phPrinter != IntPtr.Zero)
                {
                    NativeMethods.ClosePrinter(phPrinter);
                }
                else
                {
                    throw new AddPrinterException(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }
            }
        }

        public static void Delete(IPrinter printer)
        {
            IntPtr hPrinter = IntPtr.Zero;
            // DeletePrinter needs a handle opened with PRINTER_ALL_ACCESS, so the access rights
            // are filled in here rather than left empty as in Open.
            PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.PRINTER_ALL_ACCESS,
                pDatatype = IntPtr.Zero,
                pDevMode = IntPtr.Zero
            };
            try
            {
                if (!NativeMethods.OpenPrinter(printer.PrinterName, out hPrinter, printerDefaults))
                {
                    throw new DeletePrinterException(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                if (!NativeMethods.DeletePrinter(hPrinter))
                {
                    throw new DeletePrinterException(new Win32Exception(Marshal.GetLastWin32Error()).Message);

                }
            }
            finally
            {
                // This runs on the success path and on both failure paths. hPrinter stays zero
                // when OpenPrinter fails, so nothing is closed then.
                if (IntPtr.Zero != hPrinter)
                {
                    NativeMethods.ClosePrinter(hPrinter);
                }
            }
        }

        public static List<IPrinter> GetAllPrinters(PrinterFilter filter, string value)
        {
            // The unfiltered call can return null, which is turned into an empty list so the
            // filters below never see null.
            List<IPrinter> printers = GetAllPrinters() ?? new List<IPrinter>();
            switch (filter)
            {
                case PrinterFilter.DriverName:
                    // Matches ignore case under the current culture, so 'hp driver' matches 'HP
                    // Driver'. Any other filter value returns the whole list.
                    return printers.FindAll(x => x.DriverName.Equals(value, StringComparison.CurrentCultureIgnoreCase));
                case PrinterFilter.PortName:
                    return printers.FindAll(x => x.PortName.Equals(value, StringComparison.CurrentCultureIgnoreCase));
                case PrinterFilter.PrintProcessor:
                    return printers.FindAll(x => x.PrintProcessor.Equals(value, StringComparison.CurrentCultureIgnoreCase));
                default:
                    return printers;
            }
        }

        public static List<IPrinter> GetAllPrinters()
        {
            IntPtr pPrinterEnum = IntPtr.Zero;
            try
            {
                uint pcbNeeded = 0;
                uint pcReturned = 0;
                int lastError = 0;

                // Enumerates local printers and printer connections at level 2. With a zero-size
                // buffer this call is expected to fail with error 122 and report the bytes needed
                // in pcbNeeded; any other error throws GetAllPrinterException.
                if (!NativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_LOCAL | PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, null, 2, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                {
                    lastError = Marshal.GetLastWin32Error();
                    if (lastError == 122) //insufficient buffer
                    {
                        pPrinterEnum = Marshal.AllocHGlobal((int)pcbNeeded);
                        bool success = NativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_LOCAL | PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, null, 2, pPrinterEnum, pcbNeeded, ref pcbNeeded, ref pcReturned);
                        lastError = Marshal.GetLastWin32Error();
                        if (success)
                        {
                            List<IPrinter> printers = new List<IPrinter>();
                            long ptr = (long)pPrinterEnum;
                            Type printerInfoType = typeof(PrinterInfo);
                            // The records sit back to back, so each one starts size bytes after
                            // the previous one: with three printers, the reads are at offsets 0,
                            // size and 2 * size.
                            int size = Marshal.SizeOf(printerInfoType);
                            for (int i = 0; i < pcReturned; i++)
                            {
                                Printer p = new Printer((PrinterInfo)Marshal.PtrToStructure(new IntPtr(ptr), printerInfoType));
                                printers.Add(p);
                                ptr += size;
                            }
                            return printers;
                        }
                    }
                    throw new GetAllPrinterException(new Win32Exception(lastError).Message);
                }
                // Reached when the zero-size call succeeds; in that case callers get null rather
                // than an empty list.
                return null;
            }
            finally
            {
                if (pPrinterEnum != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pPrinterEnum);
                }
            }
        }

        public void Create()
        {
            Create(this);
        }
        public void Delete()
        {
            Delete(this);
        }

        /// <summary>
        /// Builds a PrintUIEntry command that names the printer and the new port, quoting both so
        /// names with spaces stay one argument. It returns true whenever no exception escapes, so
        /// true means only that the call returned without throwing.
        /// </summary>
        private bool ChangePrinterPort(string port)
        {
            try
            {
                NativeMethods.PrintUIEntry(IntPtr.Zero, IntPtr.Zero, string.Format("/Xs /q /n \"{0}\" PortName \"{1}\"", PrinterName, port), 0);
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }
    }
}
