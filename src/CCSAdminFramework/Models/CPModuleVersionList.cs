namespace CCSAdminFramework.Models
{
    using System.Collections.Generic;

    public class CPModuleVersionList
    {
        /// <summary>
        /// The list starts empty, so callers can add entries without checking for null first.
        /// </summary>
        public CPModuleVersionList()
        {
            this.cpModuleVerion = new List<CPModuleVersion>();
        }

        public List<CPModuleVersion> cpModuleVerion { get; set; }
    }
}
