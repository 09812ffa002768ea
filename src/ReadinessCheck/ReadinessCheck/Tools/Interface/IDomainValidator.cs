/*
 * Answers domain membership and domain admin questions as plain booleans.
 */
namespace ReadinessCheck.Tools.Interface
{
    public interface IDomainValidator
    {
        bool CheckMembership();

        bool IsMachineMemberOfDomain();

        bool IsCurrentUserDomainAdmin();
    }
}
