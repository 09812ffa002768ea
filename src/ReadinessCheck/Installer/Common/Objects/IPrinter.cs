using System;
using Installer.Common.Native;

namespace Installer.Common.Objects
{
    /// <summary>
    /// One printer of the spooler, as Printer reads and writes it.
    /// </summary>
    public interface IPrinter
    {
        string PrinterName { get; set; }
        string DriverName { get; set; }
        string PrintProcessor { get; set; }
        string PortName { get; set; }
        IntPtr SecurityDescriptor { get; set; }
        string Comment { get; set; }
        string ShareName { get; set; }
        PRINTER_ATTRIBUTES Attributes { get; set; }

        void Create();
        void Delete();
    }

    /// <summary>
    /// Field Printer.GetAllPrinters filters on.
    /// </summary>
    public enum PrinterFilter
    {
        None,
        DriverName,
        PortName,
        PrintProcessor
    }
}
