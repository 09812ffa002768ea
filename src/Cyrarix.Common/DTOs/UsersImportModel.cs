/*
 * Names the user ids to import, with one Disabled flag for the request.
 */
namespace Cyrarix.Common.DTOs
{
    public class UsersImportModel
    {
        public string[] UserIds { get; set; }
        public bool Disabled { get; set; }
    }
}
