using System;

namespace Cyrarix.Common.Repository.Models
{
    /// <summary>
    /// A domain as the store finds and caches it. Two models are equal when their names are,
    /// ignoring case; the rest is filled in later.
    /// </summary>
    public class DomainDataModel : IEquatable<DomainDataModel>
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string SecurityIdentifier { get; set; }
        public string StatusMessage { get; set; }

        /// <summary>
        /// True until a lookup for the domain fails.
        /// </summary>
        public bool StatusOk { get; set; } = true;

        public bool IsBlackListed { get; set; }

        public bool Equals(DomainDataModel other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DomainDataModel);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }
    }
}
