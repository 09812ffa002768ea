/*
 * Runs an install pass over this check and its nested checks, then this check's own install step.
 * Each non-Ready child that supports install is first marked Checking, then clears its messages
 * and installs recursively. After that, this check enters Checking and calls
 * InstallImplementation. Any exception escaping the sequence sets Error, adds a localized message
 * and logs the details.
 */
using System;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;
using Caliburn.Micro;

namespace ReadinessCheck.Readiness {
    public abstract partial class ReadinessBaseInstallDecorator : ReadinessBase {

        protected ReadinessBaseInstallDecorator ( [NotNull] ILoggingTool loggingTool, [NotNull] IEventAggregator eventAggregator ) : base(loggingTool, eventAggregator) {}

        public void Install ( ) {
            try {
                // Marking every pending child before any of them runs lets all of them show
                // Checking while earlier siblings are still installing.
                SetInstallChildrenToChecking();

                ClearReadinessMessages();
                // A child's Install catches its own exceptions, so a failing child ends in Error
                // and the loop goes on to the rest.
                ExecuteInstallChildren();
                ReadinessState = ReadinessState.Checking;

                InstallImplementation();
            } catch ( Exception e ) {
                ReadinessState = ReadinessState.Error;
                AddErrorMessageElement(Localization.TP_PROGRAMM_ERROR, false);
                Logger.LogError("Install-Error: " + ReadinessName + " " + (GetType().Name) + " " + Environment.NewLine + " " + e.Message + " " + Environment.NewLine + " " + e.StackTrace);
            }
        }

        private void ExecuteInstallChildren ( ) {
            foreach ( ReadinessBase check in readinessChecks ) {
                ReadinessBaseInstallDecorator readinessBaseInstallDecorator = check as ReadinessBaseInstallDecorator;
                // Children that are already Ready, or that cannot install, are skipped.
                if ( readinessBaseInstallDecorator != null && check.ReadinessState != ReadinessState.Ready ) {
                    readinessBaseInstallDecorator.ClearReadinessMessages();
                    readinessBaseInstallDecorator.Install();
                }
            }
        }

        private void SetInstallChildrenToChecking ( ) {
            foreach (ReadinessBase check in readinessChecks) {
                ReadinessBaseInstallDecorator readinessBaseInstallDecorator = check as ReadinessBaseInstallDecorator;
                if (readinessBaseInstallDecorator != null && check.ReadinessState != ReadinessState.Ready) {
                    readinessBaseInstallDecorator.ReadinessState = ReadinessState.Checking;
                }
            }
        }
    }
}
