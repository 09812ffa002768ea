namespace Cyrarix.Common.Management.GroupTemplate
{
    /// <summary>
    /// The users of managed groups (passed around, no member read).
    /// </summary>
    public class ManagedGroupUsers
    {
    }
}
