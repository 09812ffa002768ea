/*
 * Fails the check when the machine's server name is longer than the limit: it adds formatted error
 * and info texts and publishes an event that asks the shell to cancel. Otherwise it reports Ready.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Events;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.ServerName
{
    public partial class ServerName : ReadinessBase
    {
        public ServerName([NotNull]IMachineInformation machineInformation,[NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base (loggingTool,eventAggregator)
        {
            // The limit of 15 characters is also inserted into both messages. A 15-character name
            // passes, and a 16-character name fails.
            _maxLength = 15;
            if (machineInformation == null) throw new ArgumentNullException("machineInformation");
            _machineInformation = machineInformation;
            ReadinessName = Localization.TP_ACTIONTEXT_SERVERNAME;
        }

        protected override void Check()
        {
            if (_machineInformation.GetServerName().Length > _maxLength)
            {
                var errormsg = string.Format(CultureInfo.CurrentCulture, Localization.TP_SERVERNAME_TOOLONG, _maxLength);
                var infomsg = string.Format(CultureInfo.CurrentCulture, Localization.TP_SERVERNAME_TOOLONG_INFO, _maxLength);
                AddErrorMessageElement(errormsg);
                AddInfoMessageElement(infomsg);
                ReadinessState = ReadinessState.Error;
                // The cancel request is published on a background thread after the state has been
                // set to Error.
                _eventAggregator.PublishOnBackgroundThread(new CancelShellOperationEvent(Localization.TP_ABORTTEXT_SERVERNAME, false));
            }
            else
            {
                ReadinessState = ReadinessState.Ready;
            }
        }
    }
}
