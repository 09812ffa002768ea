// Stands in for WPF's System.Windows.Application (PresentationFramework) at run time under
// Mono: the start-up and shut-down members 007's App and ShellViewModel call. There is no
// dispatcher or window here: Run raises OnStartup, then waits for Shutdown.
using System;
using System.Linq;
using System.Threading;

namespace System.Windows
{
    public class Application
    {
        private readonly ManualResetEvent shutdownRequested = new ManualResetEvent(false);

        private int exitCode;

        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// The Application of this AppDomain, set when it is created.
        /// </summary>
        public static Application Current { get; private set; }

        /// <summary>
        /// Raises OnStartup with the command-line arguments, then blocks until Shutdown is called
        /// (from any thread); returns the exit code given to Shutdown.
        /// </summary>
        public int Run()
        {
            OnStartup(new StartupEventArgs(Environment.GetCommandLineArgs().Skip(1).ToArray()));
            shutdownRequested.WaitOne();
            return exitCode;
        }

        public void Shutdown(int exitCode)
        {
            this.exitCode = exitCode;
            shutdownRequested.Set();
        }

        protected virtual void OnStartup(StartupEventArgs e)
        {
        }
    }

    public class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(string[] args)
        {
            Args = args;
        }

        public string[] Args { get; }
    }
}
