using System;
using System.IO;
using Tests.Shared;

namespace DalroTo.PowerShell.Tests
{
    /// <summary>
    /// The started web host (002 at /CCREST), and PowerShell 7 (the repository's dotnet tool)
    /// with the module imported.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly WebHost host = new WebHost();

        public string Url => host.Url;

        /// <summary>
        /// Runs the commands in one pwsh process after importing the module; stdout and stderr together.
        /// </summary>
        public string Pwsh(string commands)
        {
            var module = Path.Combine(StandIns.Root, "src", "DalroTo.PowerShell", "bin", "Debug", "DalroTo.PowerShell.dll");
            var script = $"$PSStyle.OutputRendering = 'PlainText'; Import-Module '{module}'; $c = New-Object PSCredential('DALROTO\\admin', (ConvertTo-SecureString 'secret' -AsPlainText -Force)); {commands}";
            return StandIns.Run("dotnet", "pwsh -NoProfile -NonInteractive -Command \"" + script.Replace("\"", "\\\"") + "\"").Output;
        }

        public void Dispose() => host.Dispose();
    }
}
