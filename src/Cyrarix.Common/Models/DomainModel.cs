namespace Cyrarix.Common.Models
{
    /// <summary>
    /// A domain users can come from, as the services hand it out.
    /// </summary>
    public class DomainModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string SecurityIdentifier { get; set; }
        public bool StatusOk { get; set; }
        public bool IsBlackListed { get; set; }
    }
}
