namespace Cyrarix.Common.Management.User
{
    /// <summary>
    /// The outcome of an operation on one user or group.
    /// </summary>
    public class CcsUserOperationResult
    {
        public CcsUserOperationResult(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public bool Success { get; set; }
        public bool ApplyGroupTemplateFailed { get; set; }
        public string ErrorMessage { get; set; }
        public string UserPrincipalName { get; set; }
    }
}
