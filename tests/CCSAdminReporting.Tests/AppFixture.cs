namespace CCSAdminReporting.Tests
{
    /// <summary>
    /// The app's own container, as its Global builds it.
    /// </summary>
    public sealed class AppFixture : global::Tests.Shared.Apps.AppFixture<Global>
    {
    }
}
