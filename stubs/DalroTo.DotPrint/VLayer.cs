// Stands in for DalroTo.DotPrint's VLayer (DalroTo.DotPrint.VLayer), which switches the VLayer
// of a printer. The library itself is not available here, so every switch fails with an error.
using DalroTo.DotPrint.Printing;

namespace DalroTo.DotPrint.VLayer
{
    public class VLayer
    {
        /// <summary>
        /// ERROR_NOT_SUPPORTED.
        /// </summary>
        private const int NotSupported = 50;

        /// <summary>
        /// Code and text of the last failure, in that order (for "ErrorCode: {0} Message: {1}").
        /// </summary>
        public object[] LastVLayerError { get; private set; }

        /// <summary>
        /// Turns the VLayer of printer off; false, with LastVLayerError set, when that fails.
        /// </summary>
        public bool DisableVLayer(Printer printer, bool wait, bool restartSpooler)
        {
            LastVLayerError = new object[] { NotSupported, "The VLayer of " + printer.Name + " can't be switched: DalroTo.DotPrint is not available." };
            return false;
        }
    }
}
