/*
 * Implements IDomainValidator by passing each question directly to the static DomainValidation
 * helpers in Installer.Common.System. Each method returns the helper's answer unchanged and adds
 * no logic of its own; IsCurrentUserDomainAdmin passes null as its only argument.
 */
using System.Management;
using Installer.Common.Objects;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Tools.DomainValidator
{
    public class DomainValidator : IDomainValidator
    {
        public bool IsMachineMemberOfDomain()
        {
            return Installer.Common.System.DomainValidation.CheckRelationship();
        }

        public bool IsCurrentUserDomainAdmin()
        {
            return Installer.Common.System.DomainValidation.IsCurrentUserDomainAdmin(null);
        }

        public bool CheckMembership()
        {
            return Installer.Common.System.DomainValidation.CheckMembership();
        }
    }
}
