/*
 * Holds the domain validator behind this check, set once at construction.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.MembershipAndPermissions
{
    public partial class MembershipAndPermissions
    {
        private readonly IDomainValidator _domainValidator;
    }
}
