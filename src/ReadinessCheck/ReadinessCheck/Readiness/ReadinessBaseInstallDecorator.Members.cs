namespace ReadinessCheck.Readiness {
    public abstract partial class ReadinessBaseInstallDecorator {

        /// <summary>
        /// The check's own install step, run after its children are installed.
        /// </summary>
        protected abstract void InstallImplementation ( );
    }
}
