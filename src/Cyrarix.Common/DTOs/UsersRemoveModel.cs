/*
 * Names the user ids to remove, with one Undo flag for the request.
 */
namespace Cyrarix.Common.DTOs
{
    public class UsersRemoveModel
    {
        public string[] UserIds { get; set; }
        public bool Undo { get; set; }
    }
}
