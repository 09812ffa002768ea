namespace CCSAdminFramework.Models
{
    public class CPModuleVersion
    {
        /// <summary>
        /// Both strings start empty, so a new instance never has a null Name or Url.
        /// </summary>
        public CPModuleVersion()
        {
            this.Url = string.Empty;
            this.Name = string.Empty;
        }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
