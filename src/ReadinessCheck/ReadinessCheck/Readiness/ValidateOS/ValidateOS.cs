/*
 * Accepts only a recognised server operating system. A deprecated version, the default enum value,
 * a non-server machine, or Windows Server 2008 R2 below Service Pack 1 each fail with a message
 * and a cancel request to the shell; anything else reports Ready.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Events;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.ValidateOS
{
   public partial class ValidateOS : ReadinessBase
    {
        public ValidateOS([NotNull]IMachineInformation machineInformation,[NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool,eventAggregator)
        {
            if (machineInformation == null) throw new ArgumentNullException("machineInformation");
            _machineInformation = machineInformation;
            ReadinessName = Localization.TP_ACTIONTEXT_OS;
        }

        protected override void Check()
        {
            var serverVersion = _machineInformation.GetServerVersion();
            if (serverVersion == ServerVersion.DepricatedVersion ||
               (serverVersion == ServerVersion.WindowsServer2008R2 && _machineInformation.GetServicePack() < 1) ||
               !_machineInformation.IsServer() || serverVersion == default(ServerVersion)
               )
            {
                // The service-pack text is chosen only for 2008 R2 below Service Pack 1, and every
                // other failure uses the general text. Either one is filled with the OS name and
                // the service-pack name; for example, a non-server machine gets the general text.
                string localizedErrorMessage = serverVersion == ServerVersion.WindowsServer2008R2 && _machineInformation.GetServicePack() < 1 ?
                    Localization.TP_CURRENTOS_SERVICEPACK : Localization.TP_CURRENTOS;
                string errorMessage = string.Format(CultureInfo.CurrentCulture, localizedErrorMessage, _machineInformation.GetOsName() + " " + _machineInformation.GetServicePackName());
                AddErrorMessageElement(errorMessage);
                AddInfoMessageElement(Localization.TP_OSNOTSUPPORTED);
                // The state is set before the cancel request is published, so the check already
                // shows Error when the shell reacts.
                ReadinessState = ReadinessState.Error;
                _eventAggregator.PublishOnBackgroundThread(new CancelShellOperationEvent(Localization.TP_ABORTTEXT_OS, false));
            }
            else
            {
                ReadinessState = ReadinessState.Ready;
            }
        }
    }

}
