// Stands in for Castle.Facilities.WcfIntegration.WindsorServiceHostFactory<M> (Castle's WCF
// integration, not served): gives ServiceRoute the service instance for a request, resolved from
// the container that WcfFacility registered (one for the whole web application, whichever
// HttpApplication instance serves the request), and releases it after the call. Without a
// WcfFacility it falls back to the container of the HttpApplication (an IContainerAccessor).
using System;
using System.Web;
using Castle.MicroKernel;
using Castle.Windsor;

namespace Castle.Facilities.WcfIntegration
{
    public class WindsorServiceHostFactory
    {
        private static IKernel globalKernel;

        public static void RegisterContainer(IKernel kernel)
        {
            globalKernel = kernel;
        }

        private static IKernel GetKernel(HttpContext context)
        {
            if (globalKernel != null)
            {
                return globalKernel;
            }
            var accessor = context.ApplicationInstance as IContainerAccessor;
            if (accessor == null)
            {
                throw new InvalidOperationException("No WcfFacility was added and the web application does not implement IContainerAccessor.");
            }
            return accessor.Container.Kernel;
        }

        public object ResolveService(HttpContext context, Type serviceType)
        {
            return GetKernel(context).Resolve(serviceType);
        }

        public void ReleaseService(HttpContext context, object service)
        {
            GetKernel(context).ReleaseComponent(service);
        }
    }

    public class WindsorServiceHostFactory<M> : WindsorServiceHostFactory
    {
    }
}
