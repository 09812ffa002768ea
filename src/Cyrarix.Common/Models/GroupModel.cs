namespace Cyrarix.Common.Models
{
    /// <summary>
    /// An Active Directory group (passed around, no member read).
    /// </summary>
    public class GroupModel
    {
    }
}
