/*
 * Makes MVC create controllers through a Castle kernel, so their constructor dependencies come
 * from the container. MVC passes in the controller type it matched, the kernel resolves that type,
 * and ReleaseController hands the instance back to the kernel when the request ends.
 */
namespace CCSAdminFramework.Infrastructure
{
    using Castle.MicroKernel;

    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    public class WindsorControllerFactory : DefaultControllerFactory
    {
        private readonly IKernel kernel;

        public WindsorControllerFactory(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public override void ReleaseController(IController controller)
        {
            kernel.ReleaseComponent(controller);
        }

        protected override IController GetControllerInstance(RequestContext requestContext, System.Type controllerType)
        {
            if (controllerType == null)
            {
                // A null type means no controller matched the route, so the request is answered
                // with 404 and the requested path.
                throw new HttpException(404, string.Format("The controller for path '{0}' could not be found.", requestContext.HttpContext.Request.Path));
            }

            return (IController)kernel.Resolve(controllerType);
        }
    }
}
