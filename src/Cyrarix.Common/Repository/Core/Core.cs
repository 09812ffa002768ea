// IRepository and ILicenseServerStore name this namespace in a using line; nothing in it is used.
namespace Cyrarix.Common.Repository.Core
{
}
