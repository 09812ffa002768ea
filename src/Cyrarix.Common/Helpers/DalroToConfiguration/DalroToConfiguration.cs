// UserManagementService names this namespace in a using line; nothing in it is used.
namespace Cyrarix.Common.Helpers.DalroToConfiguration
{
}
