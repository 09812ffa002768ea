namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Body of the Auth call; Password is encrypted with CCSTripleDes.
    /// </summary>
    public class LogOnModel
    {
        public string Username { get; set; }
        public string Domainname { get; set; }
        public string Password { get; set; }
    }
}
