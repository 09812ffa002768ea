/*
 * Lets ASP.NET MVC create controllers through a Castle Windsor kernel, so their constructor
 * dependencies are injected, and hands each finished controller back to the kernel.
 */
using Castle.MicroKernel;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace CCSAdminReporting.Infrastructure
{
    public class WindsorControllerFactory : DefaultControllerFactory
    {
        private readonly IKernel kernel;

        public WindsorControllerFactory(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public override void ReleaseController(IController controller)
        {
            // Releasing through the kernel lets the container end the lifetime of the components
            // it created for this controller.
            kernel.ReleaseComponent(controller);
        }

        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            if (controllerType == null)
            {
                // A null type means no controller matched the request, so the request ends as a
                // 404 that names the path.
                throw new HttpException(404, String.Format("The controller for path '{0}' could not be found.", requestContext.HttpContext.Request.Path));
            }
            return (IController)kernel.Resolve(controllerType);
        }
    }
}
