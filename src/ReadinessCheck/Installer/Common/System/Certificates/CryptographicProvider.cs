namespace Installer.Common.System.Certificates
{
    /// <summary>
    /// A cryptographic service provider registered on the system.
    /// </summary>
    public class CryptographicProvider
    {
        public string Name { get; set; }

        public int Type { get; set; }
    }
}
