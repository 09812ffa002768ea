namespace DalroTo.PowerShell.Common
{
    /// <summary>
    /// The HTTP method of a request; PsWebRequest sends the name in upper case.
    /// </summary>
    public enum RequestType
    {
        Get,
        Post,
        Put,
        Delete
    }
}
