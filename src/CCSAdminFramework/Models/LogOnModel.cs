namespace CCSAdminFramework.Models
{
    using CCSAdminFramework.Resources;

    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Logon form input checked by data annotations. Both fields are required, and error messages
    /// and display labels are looked up by key in the Localization resources. DataType.Password
    /// makes MVC editors render the password as a masked input.
    /// </summary>
    public class LogOnModel
    {
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Localization))]
        [DataType(DataType.Password)]
        [Display(Name = "LogOnPasswordTitle", ResourceType = typeof(Localization))]
        public string Password { get; set; }

        [Required(ErrorMessageResourceName = "DomainUserNameRequired", ErrorMessageResourceType = typeof(Localization))]
        [Display(Name = "LogOnUserNameTitle", ResourceType = typeof(Localization))]
        public string UserName { get; set; }
    }
}
