/*
 * Pairs the user ids to update with the settings applied.
 */
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.DTOs
{
    public class UpdateUserModelDto
    {
        public string[] UserIds { get; set; }
        public DalroToSettingsModel SettingsModel { get; set; }
    }
}
