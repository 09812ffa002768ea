// Stands in for Castle.Facilities.WcfIntegration.Rest.RestServiceModel (Castle's WCF integration,
// not served): the service model a WindsorServiceHostFactory is made for. Operations are always
// REST here (see ServiceRoute), so it carries no settings.
namespace Castle.Facilities.WcfIntegration.Rest
{
    public class RestServiceModel
    {
    }
}
