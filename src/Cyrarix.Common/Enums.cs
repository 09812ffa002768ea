/// <summary>
/// Enums shared outside any namespace (IUserStore reaches them with <c>using static Enums</c>).
/// </summary>
public static class Enums
{
    /// <summary>
    /// What the AD LDS store knows about a user.
    /// </summary>
    public enum AdamUserState
    {
        NotFound = 0,
        DalroToUser = 1,
        CCSUser = 2,
        Disabled = 3
    }
}
