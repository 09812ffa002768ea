/*
 * Holds a list of file paths; it stays null until assigned because no constructor sets it.
 */
namespace CCSAdminFramework.Models
{
    using System.Collections.Generic;

    public class CPExtendedFilesModel
    {
        public List<string> FilePaths { get; set; }
    }
}
