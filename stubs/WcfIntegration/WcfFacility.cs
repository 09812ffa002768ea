// Stands in for Castle.Facilities.WcfIntegration.WcfFacility (Castle's WCF integration, not
// served). Here no WCF service hosts are built; as Castle's facility does, it registers its
// container as the one WindsorServiceHostFactory resolves services from.
using Castle.MicroKernel.Facilities;

namespace Castle.Facilities.WcfIntegration
{
    public class WcfFacility : AbstractFacility
    {
        protected override void Init()
        {
            WindsorServiceHostFactory.RegisterContainer(Kernel);
        }
    }
}
