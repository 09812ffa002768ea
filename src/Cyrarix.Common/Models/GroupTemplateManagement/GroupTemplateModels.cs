/*
 * Data holders for a group template's name and a set-all assignment flag.
 */
namespace Cyrarix.Common.Models.GroupTemplateManagement
{
    public class GroupTemplateModel
    {
        public string Name { get; set; }
    }

    public class GroupTemplateAssignmentTypes
    {
        public bool SetAll { get; set; }
    }
}
