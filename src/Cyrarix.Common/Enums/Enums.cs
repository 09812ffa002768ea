/*
 * Enums for deletion marking, authentication mode, subscriptions mode and server type. Only
 * DalroToSubscriptionsMode fixes its numbers; the others count from 0 in declared order.
 */
namespace Cyrarix.Common.Enums
{
    public enum DeletionFlag
    {
        IsMarkedForDeletion,
        IsNotMarkedForDeletion
    }

    public enum UserAuthenticationModi
    {
        Manual,
        Automatic,
        DirectService
    }

    /// <summary>
    /// The numbers are the codes DalrotoSyncLicenses.SubscriptionsMode returns.
    /// </summary>
    public enum DalroToSubscriptionsMode
    {
        Notinstalled = 0,
        Enable = 1,
        Disable = 2
    }

    public enum ServerTyp
    {
        CcsServer
    }
}
