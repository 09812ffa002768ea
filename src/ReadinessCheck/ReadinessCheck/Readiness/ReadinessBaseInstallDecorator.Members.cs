using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness {
    public abstract partial class ReadinessBaseInstallDecorator {

        /// <summary>
        /// The logger Install reports its failures to.
        /// </summary>
        private ILoggingTool jm {
            get { return Logger; }
        }

        /// <summary>
        /// The check's own install step, run after its children are installed.
        /// </summary>
        protected abstract void InstallImplementation ( );
    }
}
