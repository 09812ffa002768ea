// Stands in for DalroTo.DotPrint's printer list (DalroTo.DotPrint.Printing), which reads the
// printers of a print server. The library itself is not available here, so Load reports that
// it cannot read them.
using System.Collections.Generic;

namespace DalroTo.DotPrint.Printing
{
    /// <summary>
    /// The OS error of the last failed call.
    /// </summary>
    public class PrintError
    {
        public PrintError(int osErrorCode, string osErrorText)
        {
            OsErrorCode = osErrorCode;
            OsErrorText = osErrorText;
        }

        public int OsErrorCode { get; }

        public string OsErrorText { get; }
    }

    /// <summary>
    /// A printer of the list.
    /// </summary>
    public class Printer
    {
        public string Name { get; set; }

        /// <summary>
        /// True for a printer that prints through the VLayer.
        /// </summary>
        public bool IsVLPrinter { get; set; }
    }

    /// <summary>
    /// The printers of one server.
    /// </summary>
    public class PrinterList
    {
        /// <summary>
        /// ERROR_NOT_SUPPORTED.
        /// </summary>
        private const int NotSupported = 50;

        public PrinterList(string server)
        {
            Server = server;
            Printers = new List<Printer>();
        }

        public string Server { get; }

        public List<Printer> Printers { get; }

        public PrintError LastError { get; private set; }

        /// <summary>
        /// Fills Printers; false, with LastError set, when the printers can't be read.
        /// </summary>
        public bool Load()
        {
            Printers.Clear();
            LastError = new PrintError(NotSupported, "The printer list of " + Server + " can't be read: DalroTo.DotPrint is not available.");
            return false;
        }
    }
}
