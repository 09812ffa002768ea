/*
 * Follows the same pattern as the KB2600088 check for a second patch. The software handler is
 * asked about this patch code, the answer maps to Ready or Error, and a missing patch adds an
 * error and an info block.
 */
using System;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;
using Caliburn.Micro;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates
{

    public partial class UpdateKB2600217 : ReadinessBase
    {

        public UpdateKB2600217(ISoftwareHandler softwareHandler, ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            if(softwareHandler == null)

                throw new ArgumentNullException("softwareHandler");
            this._softwareHandler = softwareHandler;
           
        }

        protected override void Check()
        {
            // Only the patch code differs from the KB2600088 check; the product code and the info
            // text and link resources used below are the KB2600088 ones.
            var result = _softwareHandler.IsPatchInstalled(WindowsUpdateNumbers.Kb2600217PatchCode, WindowsUpdateNumbers.Kb2600088ProductCode, "DisplayName");
            ReadinessState = result ? ReadinessState.Ready : ReadinessState.Error;
            if (!result)
            {
                AddErrorMessageElement(Localization.TP_UPDATESMISSING);
                AddInfoMessageElement(Localization.TP_RTB_HEADER_IMPORTANT, true);
                AddInfoMessageElement(string.Format("\n{0}\n{1}",        
                    Localization.TP_UPDATESMISSING_INFO_KB2600088,
                    Localization.TP_UPDATESMISSING_INFO_KB2600088_URL
                    ));

            }
        }

    }
}
