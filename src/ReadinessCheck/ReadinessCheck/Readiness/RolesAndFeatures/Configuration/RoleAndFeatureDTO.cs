/*
 * A plain data holder that names one Windows role or feature in three forms: display name, unique
 * name and DISM name. The parameterless constructor leaves all three null.
 */
namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public class RoleAndFeatureDTO
    {
        public RoleAndFeatureDTO()
        {
        }

        /// <summary>
        /// Arguments come in the order display name, unique name, DISM name; the DISM name is the
        /// last argument, not the second.
        /// </summary>
        public RoleAndFeatureDTO(string name, string uniqueName, string dismName)
        {
            RoleAndFeatureName = name;
            RoleAndFeatureDismName = dismName;
            RolesAndFeatureUniqueName = uniqueName;
        }

        public string RoleAndFeatureName { get; set; }
        public string RoleAndFeatureDismName { get; set; }
        public string RolesAndFeatureUniqueName { get; set; }
    }
}
