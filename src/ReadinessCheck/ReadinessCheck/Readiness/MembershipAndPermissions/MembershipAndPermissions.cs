/*
 * Decides whether the current user and machine meet the domain requirement, using the injected
 * domain validator and the process environment. The check passes only when membership is
 * confirmed, the user is not logged on with a local account and the machine belongs to a domain. A
 * machine outside a domain gets a no-relationship error, and every other failure gets the
 * no-domain error. Any exception is reported by its message as an Error.
 */
using System;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.MembershipAndPermissions
{

    public partial class MembershipAndPermissions : ReadinessBase
    {

        public MembershipAndPermissions([NotNull] IDomainValidator domainValidator, [NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            if (domainValidator == null)
            {
                throw new ArgumentNullException("domainValidator");
            }
            _domainValidator = domainValidator;
            this.ReadinessName = Localization.TP_ACTIONTEXT_DOMAIN;
        }

        protected override void Check()
        {
            try
            {
                if (_domainValidator.CheckMembership())
                {
                    // This is true when the user's domain name equals the machine name, which is
                    // the case for a local account; the comparison ignores case.
                    var isCurrentUserLocalAdmin = Environment.UserDomainName.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase);
                    Logger.LogInfo(String.Format("IsCurrentUserLocalAdmin: {0}", isCurrentUserLocalAdmin));
                    if (!isCurrentUserLocalAdmin)
                    {
                        if (_domainValidator.IsMachineMemberOfDomain())
                        {
                            var isCurrentUserDomainAdmin = _domainValidator.IsCurrentUserDomainAdmin();
                            Logger.LogInfo(String.Format("IsCurrentUserDomainAdmin: {0}", isCurrentUserDomainAdmin));
                            // Both outcomes set Ready; the domain admin result is only logged.
                            if (!isCurrentUserDomainAdmin)
                            {
                                ReadinessState = ReadinessState.Ready;
                            }
                            else
                            {
                                ReadinessState = ReadinessState.Ready;
                            }
                        }
                        else
                        {
                            AddErrorMessageElement(Localization.TP_NORELATIONSHIP);
                            AddInfoMessageElement(Localization.TP_NORELATIONSHIP_SOLUTION);
                            ReadinessState = ReadinessState.Error;
                        }

                        // Returning here keeps the no-domain error below for a failed membership
                        // check or a local account.
                        return;
                    }
                }
                AddErrorMessageElement(Localization.TP_NODOMAIN);
                AddInfoMessageElement(Localization.TP_RECOMMENDEDPERMISSIONS);
                ReadinessState = ReadinessState.Error;
            }
            catch (Exception e)
            {
                AddErrorMessageElement(e.Message);
                ReadinessState = ReadinessState.Error;
            }
         
        }

    }
}
