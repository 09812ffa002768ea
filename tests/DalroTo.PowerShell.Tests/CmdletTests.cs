using Xunit;

namespace DalroTo.PowerShell.Tests
{
    /// <summary>
    /// The cmdlets in PowerShell 7 against the started web host; $c is a DALROTO\admin credential.
    /// </summary>
    public class CmdletTests : IClassFixture<WebHostFixture>
    {
        private const string BobSid = "S-1-5-21-1000000000-2000000000-3000000000-1102";
        private readonly WebHostFixture host;

        public CmdletTests(WebHostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void Connect_then_licence_info_and_the_enabled_and_disabled_users()
        {
            var output = host.Pwsh($"(Connect-TP -TPUrl {host.Url} -PSCredential $c).Message; 'licence: ' + (Get-TPLicenseInfo).LicenseType; 'enabled: ' + ((Get-TPUser -IsEnabled $true).DisplayName -join ','); 'disabled: ' + ((Get-TPUser -IsEnabled $false).DisplayName -join ',')");
            Assert.Contains("Connect was successful.", output);
            // the licence server behind WMI refuses here
            Assert.Contains("licence: NoLicense", output);
            // the users of the configured domain (DomainNames), from AD LDS
            Assert.Contains("enabled: Alice Enabled,Bob Recent,Dave Marked", output);
            Assert.Contains("disabled: Carol Disabled", output);
        }

        [Fact]
        public void Synchronize_to_the_mobile_print_server()
        {
            var output = host.Pwsh($"Connect-TP {host.Url} $c | Out-Null; Set-SynchronizeToTPNS -Verbose 4>&1");
            Assert.Contains("Synchronize result: TPNSSyncUsers succeeded.", output);
        }

        [Fact]
        public void Sync_shows_the_server_error_on_the_error_stream()
        {
            var output = host.Pwsh($"Connect-TP {host.Url} $c | Out-Null; Sync-TPUsers -ErrorVariable e -ErrorAction SilentlyContinue; 'error: ' + $e[0]");
            // the server reads the users and ends at the licence server's refusal
            Assert.Contains("error: One or more errors occurred.", output);
            Assert.Contains("WMIException", output);
        }

        [Fact]
        public void Settings_of_a_seeded_user_and_a_new_email()
        {
            var output = host.Pwsh($"Connect-TP {host.Url} $c | Out-Null; (Get-TPUserSettings {BobSid}).DisplayName; 'set: ' + (Set-TPUserSettings -UserID {BobSid} -EMail bob.new@dalroto.local); 'email: ' + (Get-TPUserSettings {BobSid}).EMail");
            Assert.Contains("Bob Recent", output);
            Assert.Contains("email: bob.new@dalroto.local", output);
            // the address is stored; the licence service sync (WMI) that follows fails here
            Assert.Contains("WMIException", output);
        }

        [Fact]
        public void After_Disconnect_a_cmdlet_answers_not_connected()
        {
            var output = host.Pwsh($"Connect-TP {host.Url} $c | Out-Null; Disconnect-TP; try {{ Get-TPLicenseInfo }} catch {{ $_.Exception.Message }}; Get-TPUser -ErrorVariable e -ErrorAction SilentlyContinue; 'users: ' + $e[0]");
            Assert.Contains("Disconnect was successful.", output);
            Assert.Contains("Not connected. Please call Connect-Method first.", output);
            // Get-TPUser writes its failure to the error stream
            Assert.Contains("users: Not connected.", output);
        }

        [Fact]
        public void Connect_where_nothing_listens_reports_the_failure()
        {
            var output = host.Pwsh("$r = Connect-TP http://127.0.0.1:1/ $c; 'succeeded: ' + $r.IsSucceeded; $r.Message");
            Assert.Contains("succeeded: False", output);
            Assert.Contains("Connection refused", output);
        }
    }
}
