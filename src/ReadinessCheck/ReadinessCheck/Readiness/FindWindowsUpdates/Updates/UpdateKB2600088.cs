/*
 * Asks the injected software handler whether one Windows update patch is installed and sets Ready
 * or Error from the answer. On Error it adds a missing-updates error plus an info block made of a
 * header, the update's explanation and its link.
 */
using System;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Tools.Interface;
using Caliburn.Micro;
using ReadinessCheck.Resources;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates
{

    public partial class UpdateKB2600088 : ReadinessBase
    {

        public UpdateKB2600088([NotNull] ISoftwareHandler softwareHandler,ILoggingTool loggingTool, IEventAggregator eventAggregator) : base( loggingTool, eventAggregator)
        {
            if (softwareHandler == null)

                throw new ArgumentNullException("softwareHandler");
            _softwareHandler = softwareHandler;
        }

        protected override void Check()
        {
            // The lookup is keyed by a patch code and a product code from WindowsUpdateNumbers,
            // with "DisplayName" passed as the third argument.
            var result = _softwareHandler.IsPatchInstalled(WindowsUpdateNumbers.Kb2600088PatchCode, WindowsUpdateNumbers.Kb2600088ProductCode, "DisplayName");
            ReadinessState = result ? ReadinessState.Ready : ReadinessState.Error;
            if (!result)
            {
                AddErrorMessageElement(Localization.TP_UPDATESMISSING);
                AddInfoMessageElement(Localization.TP_RTB_HEADER_IMPORTANT, true);
                // The leading newline and the separator put the explanation and the link on
                // separate lines below the header.
                AddInfoMessageElement(string.Format("\n{0}\n{1}",
                    Localization.TP_UPDATESMISSING_INFO_KB2600088,
                    Localization.TP_UPDATESMISSING_INFO_KB2600088_URL
                    ));
            }
        }

    }

}
